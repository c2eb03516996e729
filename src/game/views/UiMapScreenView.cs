/*
 * Builds and runs the PvE map screen. Init reads optional navigation values from Param: the passed
 * battle and zone, the victory flag, the previous score and several flag keys. It then creates the
 * global map and map road, the energy widget, either the home button or the presents, rating and
 * settings buttons depending on the pve_start_a version check, and the battle preview pool. Last,
 * it picks at most one of the PvP, hero or building conversations. A one-second timer later adds
 * the starter pack offer button. OnChangeOrientation moves the widgets to the new orientation's
 * placers, and OnDestroyed resets the camera and releases the road, timer, pool, handlers and open
 * talks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models;
using Assets.framework.models.buildings;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.framework.models.transactions;
using Assets.game;
using Assets.game.Components;
using Assets.game.Components.ResourcesLoad;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.content;
using Assets.game.modelsView.pve_maps.zones;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.transactions;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using Assets.game.views.Map;
using Assets.game.views.Map.BattlePreview;
using Assets.game.views.Orientation;
using Assets.game.views.UiScenario;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views
{
    public class UiMapScreenView : UiScreenView
    {
       
        /// <summary>
        /// Of the widget fields below, this class only assigns PveEnergyResources, in
        /// LoadResources. EnabledItems shows or hides it.
        /// </summary>
        [HideInInspector]
        public UiRenewableResourceView PveEnergyResources;

        /// <summary>
        /// ExperienceView, Crystals and Stars are re-parented in OnChangeOrientation and toggled in
        /// EnabledItems only when the pve_start_a version check passes.
        /// </summary>
        [HideInInspector]
        public UiExperienceView ExperienceView;

        [HideInInspector]
        public UiStaticResourceView Crystals;

        [HideInInspector]
        public UiStaticResourceView Stars;

        [HideInInspector]
        public UiLimitedResourceView FoodResources;

        [HideInInspector]
        public UiLimitedResourceView GoldResource;

        [HideInInspector]
        public UiExtraBuilderResourceView BuilderResource;

        /// <summary>
        /// Fetched again on every orientation change. Every placer used for re-parenting is read
        /// from it, so it must be current before any widget moves.
        /// </summary>
        public MapOrientationController CurrentOrientation { get; private set; }
        public UiScenarioPlayer ScenarioPlayer { get; private set; }

        private MapRoad _mapRoad;
        private GameObject _gameCamera;
        private GameObject _homeButton;
        private UiHomeButton _uiHomeButtonController;
        /// <summary>
        /// Together with _oldScore, this decides in ShowUnlockedHero whether the hero-unlock talk
        /// may play. It plays only after a victory in a battle whose previous score was 0.
        /// </summary>
        private bool _isVictory;
        private PveBattle _passedPveBattle;
        public UiConversationController CurrentTalkDialog { get; private set; }
        private UiConversationController _conversationDialog;
        private int _oldScore;

        private Zone _passedBattleZone;

        private UIDraggableCamera _gameCameraDrag;
        /// <summary>
        /// Hero ids from Param "open_heroes". An empty list when the key is absent. Only the first
        /// entry is read.
        /// </summary>
        private List<string> _openHeroes;
        private UiButtonController _homeButtonController;
        private GlobalMap _globalMap;
        private GameObject _presentsButton;
        private GameObject _ratingButton;
        public GameObject StarterPackButton { get; private set; }
        /// <summary>
        /// Offers that currently pass their requirement. InitStarterPackButton prunes and extends
        /// this list on each call, so an offer is never added twice.
        /// </summary>
        private readonly List<TransactionView> _saleViews = new List<TransactionView>();
        /// <summary>
        /// The offer that the starter pack button opens. It stays null until InitStarterPackButton
        /// creates a button, and OnStarterPackClick does nothing while it is null.
        /// </summary>
        private TransactionView _currentSaleView = null;
        /// <summary>
        /// Kept so that OnDestroyed can dispose the pending starter pack timer.
        /// </summary>
        private Timer _timerOffer;
        private UIGrid _rightSideResourcesGrid;
        private UIGrid _leftSideResourcesGrid;

        protected override void Init()
        {
            base.Init();

            CurrentOrientation = GetOrientation<MapOrientationController>();

            // The camera is found by object name and moved back to its local origin. An existing
            // UIDraggableCamera is reused, otherwise one is added. The drag scale of (1, 0) zeroes
            // the vertical component, so the map only scrolls sideways.
            _gameCamera = GameObject.Find("GameCamera");
            _gameCamera.transform.localPosition = Vector3.zero;
            _gameCameraDrag = _gameCamera.GetComponent<UIDraggableCamera>() ?? _gameCamera.AddComponent<UIDraggableCamera>();
            _gameCameraDrag.scale = new Vector2(1f, 0);
            _gameCameraDrag.scrollWheelFactor = -3f;
            _gameCameraDrag.enabled = true;

            bool isTutorial = StateManager.Player.Tutorials["1"].IsCompleted();

            // Each Param entry is optional, and a missing key falls back to null, false, 0 or an
            // empty list. For example, without "prevBattleScore" the old score is 0, which
            // ShowUnlockedHero treats as a first clear.
            _passedPveBattle = !Param.ContainsKey("passedBattle")
                ? null
                : (PveBattle)Param["passedBattle"];

            Zone passedBattleZone = !Param.ContainsKey("passedBattleZone") ? null : (Zone)Param["passedBattleZone"];
            _passedBattleZone = passedBattleZone;

            // True only when the key exists and its stored value is true.
            _isVictory = Param.ContainsKey("isVictory")
                         && (bool)Param["isVictory"];
            int oldScore = !Param.ContainsKey("prevBattleScore")
                ? 0
                : (int)Param["prevBattleScore"];

            _oldScore = oldScore;

            // Only the key's presence matters here; its value is never read. The same holds for
            // the other flag keys checked below.
            if (Param.ContainsKey("showWithFadeIn"))
            {
                StateManager.Display.Vignette.ShowWithFadeVignette(null, 1f);
            }

            _openHeroes = !Param.ContainsKey("open_heroes")
                ? new List<string>()
                : (List<string>)Param["open_heroes"];

            // The global map goes under the orientation's placer, and the road goes under this
            // screen. MapRoad.Init receives the map, and its GlobalMap property is read back right
            // after.
            GameObject go1 = StateManager.Display.AddChild(CurrentOrientation.GlobalMapPlacer, "global_map");

            GlobalMap currentMap = go1.GetComponent<GlobalMap>();
            
            GameObject go = StateManager.Display.AddChild(gameObject, "map_road");

            _mapRoad = go.GetComponent<MapRoad>();

            // The markers are locked for an explicit request and for both PvP unlock flows. That
            // way the map can't be used while the talk points at the home button.
            bool isLockMarkers = Param.ContainsKey("lockMapMarkers") ||
                                 Param.ContainsKey("pvpUnlocked") ||
                                 Param.ContainsKey("pvpUnlockedVerC");
            bool isLockCollider = Param.ContainsKey("lockMapCollider");
            _mapRoad.Init(StateManager, passedBattleZone, _passedPveBattle, _isVictory, oldScore, _gameCameraDrag, currentMap, isLockMarkers, isLockCollider);
            _globalMap = _mapRoad.GlobalMap;
            // This same call repeats in OnChangeOrientation, so the map follows the placer, root
            // and drag panel of whichever orientation is active.
            _globalMap.OnChangeOrientation(CurrentOrientation.GlobalMapPlacer, CurrentOrientation.Root, CurrentOrientation.DragRectPanel);

            // This must run before any orientation change. OnChangeOrientation dereferences
            // PveEnergyResources and both grids, which are created only here.
            LoadResources();

            StateManager.SoundManager.CrossFadePlaySound("map", LoopType.CrossFade, 1f);

            if (Param.ContainsKey("disableHomeButton"))
            {
                CurrentOrientation.HomeButtonPlacer.SetActive(false);
            }

            if (Param.ContainsKey("showTalkDialog"))
            {
                // The talk id comes from Param, and the coroutine delays the conversation by one
                // second.
                StartCoroutine(ShowTutorialTalk((string)Param["showTalkDialog"], 1f));
            }

            // The home button exists only when pve_start_a fails. When it passes, InitButtons adds
            // the other buttons instead, so _homeButton stays null in that case.
            if (!StateManager.Player.Versions.Check("pve_start_a"))
            {
                _homeButton = StateManager.Display.AddChild(CurrentOrientation.HomeButtonPlacer, "home_button", true);
                _homeButtonController = _homeButton.GetComponent<UiButtonController>();
                _homeButtonController.Init(StateManager);
                _uiHomeButtonController = _homeButton.GetComponent<UiHomeButton>();
                _uiHomeButtonController.Init(StateManager);

                // onPress fires both on press and on release. OnHomePressed ignores the press and
                // acts on the release.
                UIEventListener.Get(_homeButton).onPress += OnHomePressed;
            }

            // The scenario player is only attached here. It stays idle until InitScenario binds it
            // to a scenario id.
            ScenarioPlayer = gameObject.AddComponent<UiScenarioPlayer>();

            ContentView view = StateManager.Views.ContentsView["battle_preview_pool"];
            // The load callback is empty, and the return value is used directly as the prefab. The
            // pool instance created from it is disposed in OnDestroyed.
            GameObject asset = AssetLib.AssetManager.LoadAsset(view.Prefab, view.Path, view.Extension, view.Source, typeof (GameObject), (x) => { }) as GameObject;
            NGUITools.AddChild(gameObject, asset).GetComponent<BattlePreviewPool>().CreateInstance(StateManager);

            // The conversation choice runs in priority order: the pvpUnlocked key, then
            // pvpUnlockedVerC, then the normal path. The normal path runs when pvp_start_c fails
            // or tutorial "2" is complete. For example, if pvp_start_c passes and tutorial "2" is
            // not complete, no conversation is shown at all.
            bool unlockedPvpVerC = StateManager.Player.Versions.Check("pvp_start_c");

            if (Param.ContainsKey("pvpUnlocked"))
            {
                PvpUnlocked();
            }
            else if (Param.ContainsKey("pvpUnlockedVerC"))
            {
                PvpUnlockedVerC();
            }
            else if (!unlockedPvpVerC || unlockedPvpVerC && StateManager.Player.Tutorials["2"].IsCompleted())
            {
                // The hero talk wins. The building talk is queued only when no hero talk played
                // and the setting is active. It runs after the bundle loader finishes its
                // out-animation, and OnDestroyed removes that handler again.
                if (!ShowUnlockedHero() && StateManager.Views.CommonSettings["NewBuildingUnlockedTalkMapScreen"].IsActive)
                {
                    StateManager.Display.BundlesLoader.OnFinishedAnimationOutAction += ShowAvailableBuildingsCharacter;
                }
            }

            InitButtons();

            // This runs last, so the initialised event fires after the whole screen has been
            // built.
            OnAllElementInited();
        }

        /// <summary>
        /// The left and right grids are identical 300 by 120 vertical columns pivoted at the top.
        /// hideInactive lets a hidden widget drop out of the layout when Reposition runs. Only the
        /// energy widget is added, to the left grid.
        /// </summary>
        private void LoadResources()
        {
            GameObject grid1 = NGUITools.AddChild(CurrentOrientation.RightResourcePlacer);
            grid1.name = "Grid";
            _rightSideResourcesGrid = grid1.AddComponent<UIGrid>();
            _rightSideResourcesGrid.cellWidth = 300;
            _rightSideResourcesGrid.cellHeight = 120;
            _rightSideResourcesGrid.arrangement = UIGrid.Arrangement.Vertical;
            _rightSideResourcesGrid.pivot = UIWidget.Pivot.Top;
            _rightSideResourcesGrid.hideInactive = true;

            GameObject grid2 = NGUITools.AddChild(CurrentOrientation.LeftResourcesPlacer);
            grid2.name = "Grid";
            _leftSideResourcesGrid = grid2.AddComponent<UIGrid>();
            _leftSideResourcesGrid.cellWidth = 300;
            _leftSideResourcesGrid.cellHeight = 120;
            _leftSideResourcesGrid.arrangement = UIGrid.Arrangement.Vertical;
            _leftSideResourcesGrid.pivot = UIWidget.Pivot.Top;
            _leftSideResourcesGrid.hideInactive = true;

            PveEnergyResources = StateManager.Display.AddChild(grid2, "UiRenewableResourceView").GetComponent<UiRenewableResourceView>();
            PveEnergyResources.Init(StateManager, StateManager.Player.RenewableResources["pve_energy"], true);
            // Reposition must follow the AddChild call, or the new widget keeps its default
            // position.
            _leftSideResourcesGrid.Reposition();
        }

        /// <summary>
        /// This runs only when pve_start_a passes, which is the opposite case to the one that
        /// creates the home button in Init.
        /// </summary>
        private void InitButtons()
        {
            if (!StateManager.Player.Versions.Check("pve_start_a"))
                return;

            _presentsButton =
                StateManager.Display.AddChild(CurrentOrientation.ButtonsGrid.gameObject, "presents_button");
            // The numbered names give the three buttons a fixed name order inside the buttons
            // grid.
            _presentsButton.name = "1_presents_button";
            _presentsButton.GetComponent<UIPresentsBtn>().Init(StateManager);
            _presentsButton.GetComponent<UiButtonController>().Init(StateManager);
            UIEventListener.Get(_presentsButton).onClickCustom += OnPresentsClick;

            _ratingButton = StateManager.Display.AddChild(CurrentOrientation.ButtonsGrid.gameObject, "rating_button");
            _ratingButton.name = "2_rating_button";
            _ratingButton.GetComponent<UiButtonController>().Init(StateManager);
            UIEventListener.Get(_ratingButton).onClickCustom += OnRatingClick;

            GameObject settingsButton =
                StateManager.Display.AddChild(CurrentOrientation.ButtonsGrid.gameObject, "settings_button");
            settingsButton.name = "3_settings_button";
            settingsButton.GetComponent<UiButtonController>().Init(StateManager);
            settingsButton.GetComponent<UiSettingsButton>().Init(StateManager);

            // The layout is redone once, after all three buttons exist.
            CurrentOrientation.ButtonsGrid.Reposition();

            // The starter pack button is deferred by one second. The timer is kept so that
            // OnDestroyed can dispose it if the screen closes first.
            _timerOffer = Timer.Create(1.0f, InitStarterPackButton);
        }

        /// <summary>
        /// The dialog opens only when no other dialog is showing, so repeated clicks don't stack
        /// dialogs.
        /// </summary>
        public void OnPresentsClick(GameObject go)
        {
            if (StateManager.Display.CurrentDialog == null)
            {
                StateManager.Display.ShowDialog("UIPresents");
            }
        }

        public void OnRatingClick(GameObject go)
        {
            if (StateManager.Display.CurrentDialog == null)
            {
                StateManager.Display.ShowDialog("UIRatingView");
            }
        }

        /// <summary>
        /// This and the scroll and collider methods below forward straight to the map road.
        /// </summary>
        public void EnableMapMarker(bool enable)
        {
            _mapRoad.EnableMapMarkers(enable);
        }

        public void ShowLevelUp()
        {
        }


        public void ScrollMapRight()
        {
            _mapRoad.ScrollMapRight();
        }

        public void ScrollMapLeft()
        {
            _mapRoad.ScrollMapLeft();
        }

        public void EnableMapCollider(bool enable)
        {
            _mapRoad.EnableMapCollder(enable);
        }

        
        /// <summary>
        /// The orientation controller is refreshed first, because every re-parenting call below
        /// reads its placers. The home button controller exists only in the non-pve_start_a case,
        /// so it is null-checked. Passing false to SetParent keeps the grids' local layout instead
        /// of their world position.
        /// </summary>
        protected override void OnChangeOrientation()
        {
            base.OnChangeOrientation();

            CurrentOrientation = GetOrientation<MapOrientationController>();

            if (_homeButtonController != null)
            {
                _homeButtonController.OnChangeOrientation(CurrentOrientation.HomeButtonPlacer);
            }

            PveEnergyResources.OnChangeOrientation(CurrentOrientation.LeftResourcesPlacer.gameObject);
            if (StateManager.Player.Versions.Check("pve_start_a"))
            {
                ExperienceView.OnChangeOrientation(CurrentOrientation.RightResourcePlacer.gameObject);
                Crystals.OnChangeOrientation(CurrentOrientation.RightResourcePlacer.gameObject);
                Stars.OnChangeOrientation(CurrentOrientation.LeftResourcesPlacer.gameObject);
            }

            _globalMap.OnChangeOrientation(CurrentOrientation.GlobalMapPlacer, CurrentOrientation.Root, CurrentOrientation.DragRectPanel);
            _rightSideResourcesGrid.transform.SetParent(CurrentOrientation.RightResourcePlacer.transform,false);
            _leftSideResourcesGrid.transform.SetParent(CurrentOrientation.LeftResourcesPlacer.transform,false);
        }

        /// <summary>
        /// This expects the home button to exist, which Init arranges only when pve_start_a fails.
        /// It marks the button and starts the PvP talk.
        /// </summary>
        private void PvpUnlocked()
        {
            _homeButton.GetComponent<UiButtonController>().MarkButton(45, -80f, 80);
            CurrentTalkDialog = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>{{"conversationId", "pvp_mini_tutorial_map_talk"}}, null);

            // The lambda reads CurrentTalkDialog when the click happens. It therefore hides
            // whatever talk is current at that moment, not necessarily the one opened here.
            UIEventListener.Get(_homeButton).onClickCustom += o => CurrentTalkDialog.Hide();
        }

        /// <summary>
        /// This is the same flow as PvpUnlocked, with a different conversation id.
        /// </summary>
        private void PvpUnlockedVerC()
        {
            _homeButton.GetComponent<UiButtonController>().MarkButton(45, -80f, 80);
            CurrentTalkDialog = StateManager.Display.ShowConversation("UIConversations",
                new Dictionary<string, object> {{"conversationId", "pvp_unlocked_map_talk_c"}},
                null);

            UIEventListener.Get(_homeButton).onClickCustom += o => CurrentTalkDialog.Hide();
        }

        /// <summary>
        /// This runs only after a passed battle. It collects buildings whose template requirement
        /// and level "0" requirement and price all pass, and built instances whose next level's
        /// requirement and price pass.
        /// </summary>
        private void ShowAvailableBuildingsCharacter()
        {
            if (_passedPveBattle == null)
            {
                return;
            }

            var availableBuildings = new List<BuildingView>();
            var availableNewLevelBuildings = new Dictionary<Building, BuildingView>();

            foreach (KeyValuePair<string, BuildingTemplate> pair in StateManager.Player.BuilderMaps["0"].Buildings)
            {
                if (pair.Value.Requirement.Check() && pair.Value.Levels["0"].Requirement.Check() && pair.Value.Levels["0"].Price.Check())
                {
                    availableBuildings.Add(StateManager.Views.BuilderMapsView["0"].BuildingsView[pair.Key]);
                }

                // Each instance appears once as a key, but the view comes from its template. So
                // two upgradable instances of one template give that name two chances in the draw.
                foreach (KeyValuePair<string, object> keyValuePair in pair.Value.GetCollection())
                {
                    var building = (Building)keyValuePair.Value;
                    if (building != null && building.NextLevelId() != null &&
                        building.Levels[building.NextLevelId()].Requirement.Check() &&
                        building.Levels[building.NextLevelId()].Price.Check())
                    {
                        availableNewLevelBuildings[building] =
                            StateManager.Views.BuilderMapsView["0"].BuildingsView[pair.Key];
                    }
                }
            }

            string dialog = string.Empty;
            Dictionary<string, List<string>> defaultInsertStringDictionary;
            bool isNew = false;
            // New buildings take priority over upgrades. Random.Range with ints excludes the upper
            // bound, so with 3 new buildings the index is 0, 1 or 2.
            if (availableBuildings.Count > 0)
            {
                dialog = availableBuildings[UnityEngine.Random.Range(0, availableBuildings.Count)].Name;
                isNew = true;
            }
            else if (availableNewLevelBuildings.Count > 0)
            {
                // Dictionaries have no index, so this walks to the random-th entry. For example,
                // with random = 2 the third entry's name is used.
                int i = 0;
                int random = UnityEngine.Random.Range(0, availableNewLevelBuildings.Count);
                foreach (KeyValuePair<Building, BuildingView> availableNewLevelBuilding in availableNewLevelBuildings)
                {
                    if (i == random)
                    {
                        dialog = availableNewLevelBuilding.Value.Name;
                        break;
                    }
                    i++;
                }
            }
            else
            {
                // With nothing new and nothing upgradable, no conversation is shown.
                return;
            }

            // The localised building name is passed under insert key "0". The conversation id
            // tells a new building from an upgrade.
            defaultInsertStringDictionary = new Dictionary<string, List<string>>
            {
                {"0", new List<string> {Localization.Get(dialog)}}
            };
            // Kept so that OnDestroyed can hide this talk.
            _conversationDialog = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>{{"conversationId", isNew ? "allow_buildings_talk_new" : "allow_buildings_talk_upgrade"}, { "defaultInsertStringDictionary", defaultInsertStringDictionary }}, null);
        }

        private void OnAllElementInited()
        {
            // Subscribers to OnObjectsInitialized are notified 1.3 seconds after Init finishes.
            // With no subscribers, nothing happens.
            Timer.Create(1.3f, () =>
            {
                if (OnObjectsInitialized != null)
                    OnObjectsInitialized();
            }, true);
        }

        /// <summary>
        /// This finds the lowest-numbered zone that still has a battle with score 0, starting from
        /// the last zone index. For example, with zone ids 0 to 4 where zones 2 and 3 have unplayed
        /// battles, the result is 2. If every battle is scored, the result is 4. Zone ids must
        /// parse as integers and match the view's zone keys.
        /// </summary>
        protected override List<string> GetResources()
        {
            Zones zones = StateManager.Player.PveMaps["0"].Zones;
            int numberOfLastZone = zones.Count() - 1;
            foreach (var pair in StateManager.Player.PveMaps["0"].Zones)
            {
                foreach (var pairBattle in pair.Value.Battles)
                {
                    if (pairBattle.Value.Score == 0)
                    {
                        int zoneNum = int.Parse(pair.Value.Id);
                        if (zoneNum < numberOfLastZone)
                            numberOfLastZone = zoneNum;
                        // This break leaves only the battle loop. The outer loop still checks the
                        // remaining zones for a lower number.
                        break;
                    }
                }
            }
            // The chosen zone's sector prefab source and its extra resources are appended to the
            // base resource list.
            var resources = base.GetResources();
            ZoneView zoneView = StateManager.Views.PveMapsView["0"].Match3Zones[numberOfLastZone.ToString()];
            string prefab = StateManager.Views.ContentsView[zoneView.SectorPrefabName].Source;
            resources.Add(prefab);

            resources.AddRange(StateManager.Views.ContentsView[zoneView.SectorPrefabName].Resources);
            return resources;
        }

        /// <summary>
        /// The parameter is a conversation id. The talk replaces CurrentTalkDialog after the delay.
        /// </summary>
        private IEnumerator ShowTutorialTalk(string name, float delay)
        {
            yield return new WaitForSeconds(delay);
            CurrentTalkDialog = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object> {{"conversationId", name}}, null);
        }

        public void InitScenario(string scenarioId)
        {
            ScenarioPlayer.Init(StateManager, "map_screen", scenarioId);

            // After the player is initialised, the home button is registered under the
            // "home_button" key so the scenario can refer to it.
            LinkButtonsToScenario(ScenarioPlayer);
        }

        private void LinkButtonsToScenario(UiScenarioPlayer player)
        {
            player.LinkButton("home_button", _homeButton);
        }

        /// <summary>
        /// On release, the priority is: an enabled tutorial director receives the condition, then
        /// an enabled home button opens the main screen. Otherwise the locked dialog shows only
        /// while pvp_start_c passes and tutorial "2" is incomplete, and in any other case nothing
        /// happens.
        /// </summary>
        public void OnHomePressed(GameObject go, bool state)
        {
            if (state)
                return;

            if (StateManager.TutorialDirector.IsEnabled)
            {
                StateManager.TutorialDirector.SkipCondition("home_button_clicked");
            }
            else if (_uiHomeButtonController.IsEnabled)
            {
                StateManager.Display.ShowScreen("UIMainScreenView");
            }
            else
            {
                if (StateManager.Player.Versions.Check("pvp_start_c") && !StateManager.Player.Tutorials["2"].IsCompleted())
                {
                    StateManager.Display.ShowDialog("UiBuilderLockedView");
                }
            }
        }

        /// <summary>
        /// The energy widget is always toggled. The other widgets are toggled only with
        /// pve_start_a, and the starter pack button only once it has been created.
        /// </summary>
        public void EnabledItems(bool show)
        {
            PveEnergyResources.gameObject.SetActive(show);
            if (!StateManager.Player.Versions.Check("pve_start_a"))
                return;

            Crystals.gameObject.SetActive(show);
            ExperienceView.gameObject.SetActive(show);
            Stars.gameObject.SetActive(show);
            if (StarterPackButton != null)
                StarterPackButton.SetActive(show);
        }

        /// <summary>
        /// This returns true only when it actually shows a talk. That lets Init fall back to the
        /// building talk when this returns false.
        /// </summary>
        private bool ShowUnlockedHero()
        {
            if (_oldScore != 0 || !_isVictory)
                return false;

            // Only the first opened hero is considered. A hero view without a conversation id
            // counts as nothing shown.
            if (_openHeroes.Count > 0)
            {
                string talk = StateManager.Views.HeroesView[_openHeroes[0]].ConversationId;
                if (string.IsNullOrEmpty(talk))
                    return false;
                StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>{{"conversationId", talk}}, null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Offers whose requirement now fails are removed first. Active "main" offers that pass and
        /// aren't tracked yet are then added. Removal goes through a separate list because changing
        /// _saleViews inside its own foreach would break the enumeration.
        /// </summary>
        public void InitStarterPackButton()
        {
            bool isTutorial = StateManager.Player.Tutorials["1"].IsCompleted();

            var deleteViews = new List<TransactionView>();
            foreach (TransactionView saleView in _saleViews)
            {
                if(!saleView.Requirement.Check())
                    deleteViews.Add(saleView);
            }
            foreach (TransactionView deleteView in deleteViews)
            {
                _saleViews.Remove(deleteView);
            }

            var addViews = new List<TransactionView>();
            foreach (KeyValuePair<string, TransactionView> pair in StateManager.Views.TransactionsView)
            {
                if (pair.Value.Active && pair.Value.IsOffer && pair.Value.Offer.OfferCategory == "main" && pair.Value.Requirement.Check() &&
                    !_saleViews.Contains(pair.Value))
                {
                    addViews.Add(pair.Value);
                    _saleViews.Add(pair.Value);
                }
            }
            
            // The break means only the first newly added offer gets a button. For example, if two
            // offers qualify, both are tracked but only the first is wired and shown.
            foreach (TransactionView transactionView in addViews)
            {
                Transaction transaction = StateManager.Player.Transactions[transactionView.Id];
                // The listener is attached for that transaction's Use event under a debug tag.
                // OnTransactionUse detaches it after the first use.
                transaction.Event.Attach(transaction.TransactionEvent.Use,OnTransactionUse, "UiMainScreenView->InitStarterPackButton()");
                StarterPackButton = StateManager.Display.AddChild(CurrentOrientation.StarterPackButtonPlacer, "starter_pack_button");
                StarterPackButton.name = "buy_starterpack_button";
                StarterPackButton.GetComponent<UiStarterPackButton>().Init(StateManager, transactionView.Id);
                StarterPackButton.GetComponent<UiButtonController>().Init(StateManager);
                UIEventListener.Get(StarterPackButton).onClickCustom += OnStarterPackClick;
                // The button is created hidden unless tutorial "1" is complete.
                StarterPackButton.SetActive(isTutorial);
                _currentSaleView = transactionView;
                break;
            }
        }

        /// <summary>
        /// The handler finds the transaction that raised the event and detaches itself, so each
        /// subscription fires at most once.
        /// </summary>
        private void OnTransactionUse(CoreParams coreParams, IModelParams param)
        {
            var transaction = coreParams.stack.GetSelf<Transaction>();
            transaction.Event.Detach(transaction.TransactionEvent.Use,OnTransactionUse);
        }

        /// <summary>
        /// Clicks are ignored before an offer is chosen and while a conversation is open. The offer
        /// dialog receives the transaction view id.
        /// </summary>
        private void OnStarterPackClick(GameObject go)
        {
            if (_currentSaleView == null)
                return;
            if (StateManager.Display.CurrentConversationController == null)
            {
                StateManager.Display.ShowDialog(_currentSaleView.Offer.OfferDialogPrefab,new Dictionary<string, object> { { "transactionView", _currentSaleView.Id } });
            }
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            // The camera goes back to its origin and dragging is switched off, so the shared
            // camera doesn't keep map behaviour after this screen.
            _gameCamera.transform.localPosition = Vector3.zero;
            _gameCameraDrag.enabled = false;
            _gameCameraDrag = null;
            if (_mapRoad != null)
            {
                _mapRoad.DoDestroy();
            }
            _mapRoad = null;
            // Disposing the timer keeps InitStarterPackButton from running after the screen is
            // gone.
            if (_timerOffer != null)
                _timerOffer.Dispose();
            _timerOffer = null;
           
            // The building conversation is hidden only when the orientation-change event has
            // subscribers and that talk exists.
            if (ScreenInfo.OnOrientationChange != null && _conversationDialog != null)
            {
                _conversationDialog.Hide();
            }

            if (BattlePreviewPool.Instance != null)
            {
                BattlePreviewPool.Instance.Dispose();
            }

            // Unsubscribing keeps the bundle loader from calling ShowAvailableBuildingsCharacter
            // on a destroyed screen.
            if (StateManager != null && StateManager.Display != null)
            {
                StateManager.Display.BundlesLoader.OnFinishedAnimationOutAction -= ShowAvailableBuildingsCharacter;
            }

            if (CurrentTalkDialog != null)
            {
                CurrentTalkDialog.Hide();
            }
        }
    }
}
