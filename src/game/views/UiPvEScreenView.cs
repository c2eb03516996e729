/*
 * Runs the PvE match-3 battle screen. It reads the battle, map and zone from the screen parameters
 * and builds a new match-3 model. It then creates the quit button, move, task, score and booster
 * widgets under placers taken from the current orientation controller, and starts the battle.
 * After that, battle and model events drive everything: the start event starts the field and
 * reveals the boosters, and the intro runs loader or vignette, then the task strip, then an
 * optional helper, then the info windows. At game over the screen either offers extra-move dialogs
 * or fails the map, ending in the victory or loss dialog. Retry tears the screen down through
 * OnDestroyed and runs Init again, so the widget builders first destroy whatever a previous run
 * created.
 */
namespace Assets.game.views
{
    using System.Collections.Generic;

    using GameAnalyticsSDK;

    using UniLinq;

    using UnityEngine;

    using assets.framework.core.events;

    using Assets.game.Components;
    using Assets.game.Components.ResourcesLoad;
    using Assets.game.match3.model;
    using Assets.game.match3.model.events.modelParams;
    using Assets.game.modelsView.content;
    using Assets.game.modelsView.match3.boosters_match3;
    using Assets.game.stateManager.display;
    using Assets.game.views.Boosters;
    using Assets.game.views.Buttons;
    using Assets.game.views.Dialogs;
    using Assets.game.views.Field;
    using Assets.game.views.Field.ElementsViews;
    using Assets.game.views.Orientation;
    using Assets.game.views.Widgets;
    using Assets.game.views.Widgets.UIPointsView;
    using Assets.framework.models.actions;
    using Assets.framework.models.pve_maps;
    using Assets.framework.models.pve_maps.zones;
    using Assets.framework.models.pve_maps.zones.battles;
    using Assets.framework.models.ratings;
    using Assets.game.match3.model.elements;
    using Assets.game.transactions;

    public class UiPvEScreenView : UiBattleScreenView
    {
        /// <summary>
        /// Set in Init and again on every orientation change. Every widget is created under, or
        /// moved to, one of its placers, so it has to be resolved before any Init* or
        /// ChangeOrientation* call.
        /// </summary>
        public PveOrientationController CurrentOrientation { get; private set; }

        public UiLevelTasksStripDialog TasksStripDialog { get; private set; }

        [HideInInspector]
        public GameObject PveEnergyResources;

        /// <summary>
        /// Created by InitResources as the only entry of the right-side grid, showing the player's
        /// crystals.
        /// </summary>
        [HideInInspector]
        public GameObject CrystalsView;

        [HideInInspector]
        public GameObject GoldView;

        [HideInInspector]
        public GameObject FoodView;

        [HideInInspector]
        public UiExtraBuilderResourceView BuilderResource;

        /// <summary>
        /// The quit button. InitButtons creates it hidden, OnEndTurn shows it outside tutorials,
        /// and SetActiveInterface switches its collider.
        /// </summary>
        protected GameObject _mapButton;

        protected UiButtonController _mapButtonView;

        private UiMoveView _moveView;

        private PveMap _pveMap;

        /// <summary>
        /// When this is null, the screen skips ratings, the score view, analytics and every
        /// attempt-based helper or conversation.
        /// </summary>
        private Zone _zone;

        private UiDialogController _dialog;

        private UiConversationController _levelTalk;

        private UiTutorialHelper _tutorialHelper;

        protected UiTasksView _tasksView;

        private UiPointsView _pointsView;

        private int _currentAttempts;

        protected bool _isTutorial;

        /// <summary>
        /// Set once the screen itself has called MapModel.Fail or the player confirmed quitting. A
        /// later game-over event then shows the loss dialog instead of failing the map a second
        /// time, and ShowLooseDialog passes it on as "forcibly". Retry clears it.
        /// </summary>
        private bool _isForcibly;

        private bool _isMakeStep;

        /// <summary>
        /// Friend ratings for this battle plus the view's custom ratings, handed to the score view
        /// in InitTasks.
        /// </summary>
        private List<FriendRating> _battleRatings;

        /// <summary>
        /// Delayed booster reveal scheduled in OnPveStartBattle and disposed in OnDestroyed.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Removes the booster arrow after 8 seconds if the player has not selected the booster
        /// first.
        /// </summary>
        private Timer _boosterUnmarkTimer;

        protected PveBattle _pveBattle;

        protected bool _isOnMapClicked;

        private List<string> _heroesIdList;

        /// <summary>
        /// Set when the low-moves sale offer is actually shown.
        /// </summary>
        private bool isShowOfferDialog;

        /// <summary>
        /// Set on the first end of turn with three or fewer moves left. Neither Init nor Retry
        /// resets it, so one screen instance checks for a sale only once.
        /// </summary>
        private bool _showSaleDialog;

        private Animation _animationTasks;

        private UIGrid _rightSideResourcesGrid;

        /// <summary>
        /// At most one arrow exists: MarkButton destroys the previous one before creating another.
        /// </summary>
        private GameObject _arrowPointer;

        /// <summary>
        /// Extends the base resource list with the sources of the background, its tile and the
        /// "totems_ship" content entries.
        /// </summary>
        protected override List<string> GetResources()
        {
            var resources = base.GetResources();
            var backgroundView = StateManager.Views.ContentsView[BackgroundView.Background];
            var backgroundTile = StateManager.Views.ContentsView[BackgroundView.Tile];
            var shipTotems = StateManager.Views.ContentsView["totems_ship"];
            var list = new List<string> { backgroundView.Source, backgroundTile.Source, shipTotems.Source };
            resources.AddRange(list);
            return resources;
        }

        /// <summary>
        /// Base initialisation comes first, then the orientation, because InitPveScreen places
        /// every widget under that orientation's placers.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            CurrentOrientation = GetOrientation<PveOrientationController>();
            InitPveScreen();
        }

        /// <summary>
        /// Reads the level from Param ("pveMap" and "zone" are missing for balloon islands), builds
        /// the map model and the widgets, then starts the battle. Started and Completed are
        /// detached again in OnDestroyed, and Retry runs this again after it.
        /// </summary>
        private void InitPveScreen()
        {
            _pveMap = GetParam<PveMap>("pveMap");
            _zone = GetParam<Zone>("zone");
            // Unlike the map and zone, the battle is read with a direct cast, so the "battle"
            // entry has to be present and of this type.
            _pveBattle = (PveBattle)Param["battle"];
            // Tutorial mode hides the quit button for the whole battle and makes
            // SetActiveInterface a no-op.
            _isTutorial = StateManager.TutorialDirector.IsEnabled || GetParam("tutorial", false);

            // Heroes already open before the battle; the victory dialog names the ones opened by it.
            _heroesIdList = new List<string>();
            foreach (var heroPair in StateManager.Player.Heroes)
            {
                if (heroPair.Value.Requirement.Check())
                {
                    _heroesIdList.Add(heroPair.Value.Id);
                }
            }

            // Both handlers are detached in OnDestroyed. Without that, each retry would attach
            // another copy and every event would be handled twice.
            _pveBattle.Event.Attach(_pveBattle.BattleEvent.Started, OnStartBattle, "uiPvEScreenView -> Init");
            _pveBattle.Event.Attach(_pveBattle.BattleEvent.Completed, OnBattleCompleted, "uiPvEScreenView -> Init");

            // A new model is built on every Init, so a retry starts with a fresh board. It draws
            // from the player's "match3" random source and the first UI root.
            SetMapModel(new Match3Map(GameTypes.PvEBattle, StateManager, ViewModel, StateManager.Player.Randoms["match3"], UIRoot.list[0], ViewModel.Stars, true, _isTutorial));
            // A normal start passes 0, which leaves the level's own modifier.
            MapModel.GlobalDamageModifer *= Mathf.Max(GetParam("damage_modifer", 1), 1);

            // Runs before InitTasks because the score view created there receives _battleRatings.
            InitRatings();
            // The resources grid stays on the screen across retries, so it is built once.
            if (_rightSideResourcesGrid == null)
            {
                InitResources();
            }
            // The widget builders run after InitBattle and hand Field and MapModel to their
            // widgets.
            InitButtons();
            InitBattle(false);
            InitTasks();
            InitBoostersView();

            // Without the vignette the intro starts once the loader has gone.
            if (!IsVignette)
            {
                // The handler is removed again in OnVignetteHidden and in OnDestroyed. On a retry
                // IsVignette is true, so the intro is started from the vignette callback instead.
                StateManager.Display.BundlesLoader.OnFinishedAnimationOutAction += OnVignetteHidden;
            }

            // Started and Completed are attached above, so the handlers are already in place when
            // the battle starts.
            _pveBattle.Start();
        }

        /// <summary>
        /// Ship backgrounds switch the background texture camera off. Every other background uses
        /// the batched background, which OnDestroyed disables again.
        /// </summary>
        protected override void OnAllElementInited()
        {
            if (ViewModel.Background != "pirate_ship" && ViewModel.Background != "ship")
            {
                StateManager.Display.EnableBatchBackground(true, this);
            }
            else
            {
                StateManager.Display.BackgroundTextureCamera.gameObject.SetActive(false);
                StateManager.Display.BackgroundTextureCamera.enabled = false;
            }

            base.OnAllElementInited();
        }

        /// <summary>
        /// Builds a vertical grid of 300 by 90 cells under the right-side placer. Hidden entries
        /// take no cell, and Reposition lays out the crystals view after it is added.
        /// </summary>
        private void InitResources()
        {
            var tr = NGUITools.AddChild(CurrentOrientation.RightResourcesPlacer);
            tr.name = "Grid";
            _rightSideResourcesGrid = tr.AddComponent<UIGrid>();
            _rightSideResourcesGrid.cellWidth = 300;
            _rightSideResourcesGrid.cellHeight = 90;
            _rightSideResourcesGrid.arrangement = UIGrid.Arrangement.Vertical;
            _rightSideResourcesGrid.pivot = UIWidget.Pivot.Top;
            _rightSideResourcesGrid.hideInactive = true;

            CrystalsView = StateManager.Display.AddChild(tr, "UiStaticResourceView");

            CrystalsView.GetComponent<UiStaticResourceView>().Init(StateManager, StateManager.Player.StaticResources["crystals"], null, true, true, false);
            _rightSideResourcesGrid.Reposition();
        }

        // ReSharper disable once UnusedMember.Global
        protected override void OnChangeOrientation()
        {
            base.OnChangeOrientation();

            CurrentOrientation = GetOrientation<PveOrientationController>();

            ChangeOrientationButtons();
            ChangeOrientationBoosters();
            ChangeOrientationTasks();
            ChangeOrientationResources();
        }

        private void ChangeOrientationResources()
        {
            // With worldPositionStays set to false, the grid keeps its local offset relative to
            // the new placer instead of its old screen position.
            _rightSideResourcesGrid.transform.SetParent(CurrentOrientation.RightResourcesPlacer.transform, false);
        }

        private void ChangeOrientationButtons()
        {
           
            _mapButtonView.OnChangeOrientation(CurrentOrientation.ExitButtonPlacer);
        }

        private void ChangeOrientationBoosters()
        {
            BoostersView.ChangeOrientation(CurrentOrientation.BoostersPlacer);
        }

        /// <summary>
        /// The widgets are checked for null because the score view exists only when a zone is set.
        /// </summary>
        private void ChangeOrientationTasks()
        {
            if (_moveView != null)
            {
                _moveView.OnChangeOrientation(CurrentOrientation.MovesPlacer);
            }

            if (_tasksView != null)
            {
                _tasksView.OnChangeOrientation(CurrentOrientation.TasksPlacer);
            }

            if (_pointsView != null)
            {
                _pointsView.OnChangeOrientation(CurrentOrientation.ScorePlacer);
            }
        }

        /// <summary>
        /// Destroys the move, task and score views of a previous run, then creates the desktop or
        /// mobile prefab of each. The score view is built only when a zone exists.
        /// </summary>
        protected void InitTasks()
        {
            if (_tasksView != null)
            {
                Destroy(_tasksView.gameObject);
            }

            if (_moveView != null)
            {
                Destroy(_moveView.gameObject);
            }

            _moveView = StateManager.Display.AddChild(CurrentOrientation.MovesPlacer, !ScreenInfo.IsMobile ? "UiMovesView" : "UiMovesView_Mobile").GetComponent<UiMoveView>();
            _moveView.Init(StateManager, MapModel, Field);

            _tasksView = StateManager.Display.AddChild(CurrentOrientation.TasksPlacer, !ScreenInfo.IsMobile ? "UiTasksMovesView" : "UiTasksMovesView_Mobile").GetComponent<UiTasksView>();

            var uiTasksMovesView = _tasksView as UiTasksMovesView;
            if (uiTasksMovesView != null)
            {
                // The moves placer is given to the task view before Init so it is available while
                // the view sets itself up.
                uiTasksMovesView.MoveObjectPlacer = CurrentOrientation.MovesPlacer;
            }

            _tasksView.Init(StateManager, MapModel, Field);

            if (_zone != null)
            {
                if (_pointsView != null)
                {
                    Destroy(_pointsView.gameObject);
                }

                _pointsView = StateManager.Display.AddChild(CurrentOrientation.ScorePlacer, !ScreenInfo.IsMobile ? "UiPointsWithProgressView" : "UiPointsWithProgressView_Mobile").GetComponent<UiPointsView>();
                _pointsView.InitPve(StateManager, _zone.Id, _pveBattle.Id, Field, _battleRatings);
            }
            else
            {
                if (!ScreenInfo.IsMobile)
                {
                    var pos = _tasksView.gameObject.transform.localPosition;
                    _tasksView.gameObject.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);
                }
            }
        }

        /// <summary>
        /// Collects the friend ratings stored under map, then zone, then battle, checking each
        /// level before indexing. It then appends the battle view's custom ratings, flagged true.
        /// For example, if the ratings contain the map but not the zone, only the custom entries
        /// end up in the list.
        /// </summary>
        protected void InitRatings()
        {
            if (_zone == null)
            {
                return;
            }

            if (_battleRatings != null)
            {
                _battleRatings.Clear();
            }

            _battleRatings = new List<FriendRating>();

            if (StateManager.Ratings.FriendsPveRatings.ContainsKey(_pveMap.Id) && StateManager.Ratings.FriendsPveRatings[_pveMap.Id].ContainsKey(_zone.Id) && StateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id].ContainsKey(_pveBattle.Id))
            {
                _battleRatings.AddRange(StateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id][_pveBattle.Id]);
            }

            var customRatings = StateManager.Views.PveMapsView[_pveMap.Id].Match3Zones[_zone.Id].BattlesView[_pveBattle.Id].CustomRatings;
            foreach (var item in customRatings)
            {
                _battleRatings.Add(new FriendRating(item.Key, item.Value, true));
            }
        }

        /// <summary>
        /// Replaces any previous quit button with the desktop or mobile prefab. The button starts
        /// hidden and the click guard is reset for the new run.
        /// </summary>
        protected void InitButtons()
        {
            if (_mapButton != null)
            {
                Destroy(_mapButton);
            }

            var path = !ScreenInfo.IsMobile ? "quit_button" : "quit_button_mobile";
            _mapButton = StateManager.Display.AddChild(CurrentOrientation.ExitButtonPlacer, path);
            _mapButtonView = _mapButton.GetComponent<UiButtonController>();
            _mapButtonView.Init(StateManager);

            // The old button is destroyed above, so only the new one carries this click handler.
            UIEventListener.Get(_mapButton).onClickCustom += OnMapClicked;
            _mapButton.SetActive(false);
            _isOnMapClicked = false;
        }

        /// <summary>
        /// A booster is listed only if every action it names (use, buy and premium use) passes its
        /// requirement; an empty action name is skipped. For example, a booster whose use action
        /// passes but whose buy action fails is left out.
        /// </summary>
        protected void InitBoostersView()
        {
            if (BoostersView != null)
            {
                Destroy(BoostersView.gameObject);
            }

            var lProjection = new List<BoosterMatch3View>();
            foreach (var bView in ViewModel.Boosters)
            {
                var boosterView = StateManager.Views.Match3View.BoosterMatch3View[bView];

                var allow = true;

                if (!string.IsNullOrEmpty(boosterView.UseAction))
                {
                    var boosterActionUse = StateManager.Player.Actions[boosterView.UseAction];
                    if (!boosterActionUse.Requirement.Check())
                    {
                        allow = false;
                    }
                }

                if (!string.IsNullOrEmpty(boosterView.BuyAction))
                {
                    var boosterActionBuy = StateManager.Player.Actions[boosterView.BuyAction];
                    if (!boosterActionBuy.Requirement.Check())
                    {
                        allow = false;
                    }
                }

                if (!string.IsNullOrEmpty(boosterView.UsePremiumAction))
                {
                    var boosterActionPremium = StateManager.Player.Actions[boosterView.UsePremiumAction];
                    if (!boosterActionPremium.Requirement.Check())
                    {
                        allow = false;
                    }
                }

                if (allow)
                {
                    lProjection.Add(boosterView);
                }
            }

            // The view is created even when the placer is inactive, but it is initialised only
            // when the placer is active. OnPveStartBattle applies the same condition before
            // revealing the boosters.
            BoostersView = StateManager.Display.AddChild(CurrentOrientation.BoostersPlacer, "UIBattleBoostersView").GetComponent<UiBoostersView>();
            if (CurrentOrientation.BoostersPlacer.activeSelf)
            {
                BoostersView.Init(StateManager, lProjection, MapModel, Field);
            }
        }

        /// <summary>
        /// Makes every task item in the task view glow.
        /// </summary>
        public void AnimateSelectTasks()
        {
            foreach (var task in _tasksView.TaskItems)
            {
                task.ShowGlow();
            }
        }

        /// <summary>
        /// Starts the intro. Battle music plays for every battle except "tut_1". The task strip
        /// dialog is skipped for "tut_d", whose intro continues at once; every other battle
        /// continues when the strip is destroyed.
        /// </summary>
        private void StartAnimationBattle()
        {
            if (_pveBattle.Id != "tut_1")
            {
                StateManager.SoundManager.CrossFadePlaySound("battle", LoopType.Simple, 1f);
            }

            if (_pveBattle.Id == "tut_d")
            {
                AfterTaskStripDestoyed();
            }
            else
            {
                TasksStripDialog =
                    StateManager.Display.ShowDialog(
                        "UILevelTasksStripDialog",
                        new Dictionary<string, object>{ {"battle", _pveBattle}, {"battleView", ViewModel} }) as UiLevelTasksStripDialog;
                TasksStripDialog.OnDestroyedDialog += OnTaskStripDestroyed;
            }
        }

        /// <summary>
        /// After the intro windows, boarding elements show their speech at once and one yell sound
        /// plays. The level conversation opens only on the first attempt of a battle that has a
        /// zone and a non-empty ShowTalkDialog.
        /// </summary>
        protected virtual void AfterInfoWindowsActions()
        {
            if (Field.Model.BoardingElements.Count > 0)
            {
                foreach (var element in Field.Elements)
                {
                    if (element.Key.Category == "boarding")
                    {
                        var elementView = element.Value as BoardingElementView;
                        if (elementView != null)
                        {
                            elementView.ShowTalkInstantly();
                        }
                    }
                }

                StateManager.SoundManager.PlayFxSound("tutorial_pirates_yell", ChannelType.Center);
            }

            if (_zone != null)
            {
                var attCount = StateManager.Player.PveMaps[_pveMap.Id].Zones[_zone.Id].Battles[_pveBattle.Id].Attempts;

                if (ViewModel.ShowTalkDialog != string.Empty && attCount == 1)
                {
                    _levelTalk = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>{ { "conversationId", ViewModel.ShowTalkDialog } });
                }
            }
        }

        /// <summary>
        /// Re-enables the quit button collider and passes the hero ids collected before the battle,
        /// so the dialog can compare them with the heroes open now.
        /// </summary>
        protected virtual void ShowVictoryDialog(CompleteBattleParams battleParams)
        {
            SetActiveInterface(true);
            StateManager.Display.ShowDialog("UIVictoryDialog", new Dictionary<string, object>
                                                                   {
                                                                       { "match3Map", MapModel }, 
                                                                       { "pveMap", _pveMap }, 
                                                                       { "zone", _zone }, 
                                                                       { "battle", _pveBattle }, 
                                                                       { "isTutorial", _isTutorial }, 
                                                                       { "oldScore", battleParams.OldScore }, 
                                                                       { "battleParam", battleParams }, 
                                                                       {
                                                                           "available_heroes", 
                                                                           _heroesIdList
                                                                       }
                                                                   });
        }

        /// <summary>
        /// Shows the helper only when the view names one and a zone exists. The next button appears
        /// only on the first attempt.
        /// </summary>
        public void ShowHelper()
        {
            if (!string.IsNullOrEmpty(ViewModel.Match3Helper) && _zone != null)
            {
                // Attempts are read from the map of this screen.
                var showNextButton = _zone != null && StateManager.Player.PveMaps[_pveMap.Id].Zones[_zone.Id].Battles[ViewModel.Id].Attempts == 1;

                var tutorialHelp = StateManager.Display.AddChild(CurrentOrientation.Match3HelperPlacer, "tutorial_helper");
                _tutorialHelper = tutorialHelp.GetComponent<UiTutorialHelper>();
                _tutorialHelper.Show(StateManager, ViewModel.Match3Helper, ViewModel.Match3HelperDescription, showNextButton);
            }
        }

        /// <summary>
        /// Passes this screen as "parent_screen" and the _isForcibly flag as "forcibly", then hides
        /// the level conversation if one was opened.
        /// </summary>
        protected virtual void ShowLooseDialog()
        {
            StateManager.Display.ShowDialog("UILooseDialog", new Dictionary<string, object>{ { "Match3Map", MapModel }, { "pveMap", _pveMap }, { "zone", _zone }, { "battle", _pveBattle }, { "forcibly", _isForcibly }, { "parent_screen", this } });

            if (_levelTalk != null)
            {
                _levelTalk.Hide();
            }
        }

        /// <summary>
        /// Only the quit button collider is switched. In tutorials the collider is left as it is.
        /// </summary>
        private void SetActiveInterface(bool isActive)
        {
            if (_isTutorial)
            {
                return;
            }

            _mapButton.GetComponent<BoxCollider>().enabled = isActive;
        }
  
        /// <summary>
        /// Clears the quit and fail flags and hides the quit button. The actual rebuild happens in
        /// OnHideVignette, once the vignette has faded in.
        /// </summary>
        public override void Retry(int damageModifer = 1)
        {
            base.Retry(damageModifer);
            _isForcibly = false;
            _isOnMapClicked = false;
            IsVignette = true;
            _mapButton.SetActive(false);
            StateManager.Display.Vignette.HideWithFadeVignette(() => { OnHideVignette(damageModifer); }, 0.5f, 3);
        }

        /// <summary>
        /// The flag blocks a second confirmation dialog while one is open. It is cleared only by a
        /// "no" answer or by a new Init.
        /// </summary>
        public void OnMapClicked(GameObject go)
        {
            if (_isOnMapClicked)
            {
                return;
            }

            _isOnMapClicked = true;

            _dialog = StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object> {
                { "title", "ui-quit_level_question" },
                { "text", "ui-are_you_sure_cancel_level" },
                { "yesButtonText", "ui-quit" },
                { "noButtonText", "ui-resume" },
                { "yesButtonColor", ButtonColor.Red },
                { "noButtonColor", ButtonColor.Yellow },
                { "isReversePosition", true }
            });

            _dialog.OnConfirmed += OnConfirmClick;
        }

        /// <summary>
        /// Param carries the modifier into the next Init: Retry(2) stores 2, Max(2, 1) gives 2, and
        /// the global damage modifier is doubled. OnDestroyed detaches events and disposes timers
        /// before Init attaches fresh ones, and fading the vignette out then calls
        /// OnVignetteHidden, which starts the intro.
        /// </summary>
        private void OnHideVignette(int damageModifer)
        {
            Param["damage_modifer"] = damageModifer;
            OnDestroyed();
            Init();
            StateManager.Display.Vignette.ShowWithFadeVignette(OnVignetteHidden, 0.5f);
        }

        /// <summary>
        /// On "yes" the map is failed once, unless the battle is already won or the screen has
        /// failed it already. _isOnMapClicked stays set, so the button stays inert. On "no" the
        /// button can be used again.
        /// </summary>
        private void OnConfirmClick(bool isConfirmed)
        {
            if (isConfirmed)
            {
                if (MapModel == null)
                {
                    return;
                }

                if (!MapModel.GameVictory && !_isForcibly)
                {
                    _isForcibly = true;
                    Field.IsGameOver = true;
                    MapModel.Fail();
                }

                SetActiveInterface(true);
            }
            else
            {
                _isOnMapClicked = false;
            }
        }

        /// <summary>
        /// Unsubscribes after continuing the intro, so the handler runs once per strip.
        /// </summary>
        private void OnTaskStripDestroyed()
        {
            AfterTaskStripDestoyed();
            TasksStripDialog.OnDestroyedDialog -= OnTaskStripDestroyed;
        }

        /// <summary>
        /// There are three paths. If a helper is set, a zone exists and this is the first attempt,
        /// the helper is shown and the intro continues when it closes. If a helper is set
        /// otherwise, the info windows run and the field starts unless the map starts by itself.
        /// With no helper set, only the info windows run here.
        /// </summary>
        private void AfterTaskStripDestoyed()
        {
            if (!string.IsNullOrEmpty(ViewModel.Match3Helper))
            {
                var showNextButton = _zone != null && StateManager.Player.PveMaps[_pveMap.Id].Zones[_zone.Id].Battles[ViewModel.Id].Attempts == 1;
                if (showNextButton)
                {
                    var tutorialHelp = StateManager.Display.AddChild(CurrentOrientation.Match3HelperPlacer, "tutorial_helper");
                    _tutorialHelper = tutorialHelp.GetComponent<UiTutorialHelper>();
                    _tutorialHelper.Show(StateManager, ViewModel.Match3Helper, ViewModel.Match3HelperDescription, showNextButton);
                    _tutorialHelper.OnCloseAction += OnTutorialWindowDestroyed;
                }
                else
                {
                    AfterInfoWindowsActions();

                    if (!ViewModel.AutoStartMap)
                    {
                        Field.StartBattle();
                    }
                }
            }
            else
            {
                AfterInfoWindowsActions(); 
            }
        }

        /// <summary>
        /// Continues the intro after the helper closes. On the first attempt of a zone battle it
        /// can also point at a booster, then starts the field unless the map starts by itself.
        /// </summary>
        private void OnTutorialWindowDestroyed()
        {
            AfterInfoWindowsActions();

            if (_zone != null)
            {
                if (ViewModel.ShowBoosterHelper)
                {
                    if (StateManager.Player.PveMaps[_pveMap.Id].Zones[_zone.Id].Battles[ViewModel.Id].Attempts == 1)
                    {
                        ShowUseBoosterHelper();
                    }
                }
            }

            if (!ViewModel.AutoStartMap)
            {
                Field.StartBattle();
            }

            _tutorialHelper.OnCloseAction -= OnTutorialWindowDestroyed;
        }

        /// <summary>
        /// The loader subscription exists only on the non-vignette path, so it is removed only
        /// there before the intro starts.
        /// </summary>
        protected override void OnVignetteHidden()
        {
            if (!IsVignette)
            {
                StateManager.Display.BundlesLoader.OnFinishedAnimationOutAction -= OnVignetteHidden;
            }

            StartAnimationBattle();
        }

        /// <summary>
        /// The analytics fail event is sent only while the battle's Score is 0 and a zone exists.
        /// The battle then records the failure with the fuuu factor and seed from the game-over
        /// parameters, animations stop, and the loss dialog opens.
        /// </summary>
        protected override void OnBattleFailed(CoreParams cp, IModelParams modelParams)
        {
            if (_pveBattle.Score == 0 && _zone != null)
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "zone_" + _zone.Id + ":battle_" + _pveBattle.Id);
            }

            base.OnBattleFailed(cp, modelParams);
            var battleGameOverParams = modelParams as BattleGameOverParams;
            _pveBattle.Fail(battleGameOverParams.FuuuFactor, battleGameOverParams.Seed);

            if (Field != null)
            {
                Field.StopAllAnimation();
            }

            ShowLooseDialog();
        }

        /// <summary>
        /// Records the win on the battle with score, crushed buildings and replay. The victory
        /// dialog is opened by OnBattleCompleted, which is attached to the battle's Completed
        /// event.
        /// </summary>
        protected override void OnBattleWon(CoreParams cp, IModelParams modelParams)
        {
            base.OnBattleWon(cp, modelParams);
            var battleGameOverParams = modelParams as BattleGameOverParams;
            _pveBattle.Complete(battleGameOverParams.Score, battleGameOverParams.CrushedBuildings, battleGameOverParams.Replay, true);

            if (Field != null)
            {
                Field.StopAllAnimation();
            }
        }

        /// <summary>
        /// With a zone, a Score of 0 at this point sends a progression "Complete" event and a
        /// design event ending in ":FirstVictory". Any other score sends one ending in ":Victory",
        /// for example "PvE:zone_3:battle_b7:Victory" for zone 3 and battle b7.
        /// </summary>
        protected override void OnBattleCompleted(CoreParams cp, IModelParams modelParams)
        {
            if (_zone != null)
            {
                if (_pveBattle.Score == 0)
                {
                    GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "zone_" + _zone.Id + ":battle_" + _pveBattle.Id);

                    GameAnalyticsManager.SendDesignEvent("PvE:zone_" + _zone.Id + ":battle_" + _pveBattle.Id + ":FirstVictory");

                }
                else
                {
                    GameAnalyticsManager.SendDesignEvent("PvE:zone_" + _zone.Id + ":battle_" + _pveBattle.Id + ":Victory");
                }
            }

            var battleParams = (CompleteBattleParams)modelParams;

            if (Field != null)
            {
                Field.StopAllAnimation();
            }

            ShowVictoryDialog(battleParams);
        }

        /// <summary>
        /// Locks the quit button while game over is processed. OnBattleGameover unlocks it again.
        /// </summary>
        protected override void OnGameOver(CoreParams cp, IModelParams modelParams)
        {
            SetActiveInterface(false);
        }
        
        /// <summary>
        /// The offer path runs only when RebuildResult is set, the screen has not failed the map
        /// itself and the battle is not "on_time". Without offers the map is failed. With offers,
        /// any open dialog is hidden first and the fail strip follows once it is destroyed. In
        /// every other case the map is failed once, and a repeated event is ignored.
        /// </summary>
        protected override void OnBattleGameover(CoreParams cp, IModelParams modelParams)
        {
            SetActiveInterface(true);

            //если остались бустеры или ходы для ремонта - то ремонтируем
            if (MapModel.RebuildResult && !_isForcibly && !(ViewModel.TypeOfBattle == "on_time"))
            {
                // проверка отображения диалогов о бесплатных ходах
                if (!CheckFailedDialog())
                {
                    if (!_isForcibly)
                    {
                        _isForcibly = true;
                        MapModel.Fail();
                        return;
                    }

                    ShowLooseDialog();
                    return;
                }
                
                // если есть диалоги с предложениями оправдания неудачи, то ждем закрытия последнего
                if (StateManager.Display.CurrentDialog != null)
                {
                    StateManager.Display.CurrentDialog.OnDestroyedDialog += ShowLevelFailStripDialog;
                    StateManager.Display.CurrentDialog.Hide();
                }
                else
                {
                    ShowLevelFailStripDialog();
                }

                return;
            }
            
            if (_isForcibly)
            {
                return;
            }

            _isForcibly = true;
            MapModel.Fail();
        }

        /// <summary>
        /// OnConfirmed is assigned rather than added, replacing any earlier handler. A confirmed
        /// result makes the screen take no action. A declined one fails the map the first time and
        /// shows the loss dialog if the screen has already failed it.
        /// </summary>
        private void ShowLevelFailStripDialog()
        {
            var dialog = StateManager.Display.ShowDialog("UILevelFailStripDialog", new Dictionary<string, object> { { "mapModel", MapModel }, { "field_view", Field } });
            dialog.OnConfirmed = confirmed =>
            {
                if (confirmed)
                {
                    return;
                }

                if (!_isForcibly)
                {
                    _isForcibly = true;
                    MapModel.Fail();
                    return;
                }
                
                ShowLooseDialog();
            };
        }

        /// <summary>
        /// The base handling runs before the PvE-specific start.
        /// </summary>
        protected override void OnStartBattle(CoreParams cp, IModelParams param)
        {
            base.OnStartBattle(cp, param);
            OnPveStartBattle(cp, param);
        }

        /// <summary>
        /// Applies the complexity sent with the start event, starts the field and plays the desktop
        /// or vertical show animation of the task view. The booster reveal is scheduled 4.5 seconds
        /// later, and only when the booster placer is active.
        /// </summary>
        protected virtual void OnPveStartBattle(CoreParams cp, IModelParams param)
        {
            var paramStart = param as StartBattleParams;
            MapModel.SetComplexity(paramStart.ComplexityId);
            Field.StartBattle();
            _tasksView.GetComponent<Animation>().Play(!ScreenInfo.IsMobile ? "UITasksView_Show" : "UITasksView_Show_Vertical");

            if (CurrentOrientation.BoostersPlacer.activeSelf)
            {
                _timer = Timer.Create(4.5f, BoostersView.ShowAllBooster);
            }

            SetActiveInterface(true);
        }

        /// <summary>
        /// Marks that the player has made a move once any step has been spent.
        /// </summary>
        protected override void OnStartTurn(CoreParams cp, IModelParams modelParams)
        {
            base.OnStartTurn(cp, modelParams);
            if (MapModel.SpentSteps > 0)
            {
                _isMakeStep = true;
            }
        }

        /// <summary>
        /// The quit button appears after the first finished turn outside tutorials. With three or
        /// fewer moves left and no win, the sale lookup runs once, keyed by the attempt count as
        /// text. For example, on attempt 2 it reads AvailableSales["2"] and shows that
        /// transaction's offer dialog if its requirement passes.
        /// </summary>
        protected override void OnEndTurn(CoreParams cp, IModelParams modelParams)
        {
            if (!_isTutorial)
            {
                _mapButton.SetActive(true);
            }

            if (MapModel.Steps <= 3 && !isShowOfferDialog && !_showSaleDialog && !MapModel.GameVictory)
            {
                _showSaleDialog = true;
                object transactionName;

                if (_pveBattle.AvailableSales.TryGetValue(_pveBattle.Attempts.ToString(), out transactionName))
                {
                    var tName = (string)transactionName;
                    if (!string.IsNullOrEmpty(tName))
                    {
                        var tView = StateManager.Views.TransactionsView[tName];
                        if (tView.Requirement.Check())
                        {
                            isShowOfferDialog = true;
                            StateManager.Display.ShowDialog(tView.Offer.OfferDialogPrefab, 
                                new Dictionary<string, object> { { "transactionView", "pve_battle_sale" }, { "battleTitle", ViewModel.Title } });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Points at the first booster cell with an arrow tilted 45 degrees and offset by (-80,
        /// 80). The arrow is removed when that booster is selected or after 8 seconds, whichever
        /// comes first.
        /// </summary>
        private void ShowUseBoosterHelper()
        {
            var boosterView = BoostersView.Boosters.Keys.First();
            MarkButton(boosterView.Widget, 45f, -80, 80);
            boosterView.OnSelected += UnmarkButton;

            StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>{{ "conversationId", ViewModel.BoosterHelperConversation}});

            _boosterUnmarkTimer = Timer.Create(8, () => { UnmarkButton(boosterView); });
        }

        /// <summary>
        /// Replaces any existing arrow, puts it under the given object with the given rotation and
        /// offset, and copies that object's layer onto the whole arrow so it renders with its
        /// target.
        /// </summary>
        public void MarkButton(GameObject parent, float arrowAngle = 0, float offsetX = 0, float offsetY = 0)
        {
            if (_arrowPointer != null)
            {
                Destroy(_arrowPointer);
            }

            _arrowPointer = StateManager.Display.AddChild(parent.gameObject, "tutorial_arrow_vertical");
            _arrowPointer.transform.localRotation = Quaternion.Euler(0, 0, arrowAngle);
            _arrowPointer.transform.localPosition = new Vector3(offsetX, offsetY, 0);
            ChangeLayersRecursively(_arrowPointer.transform, parent.gameObject.layer);
        }

        /// <summary>
        /// The booster argument is not read. The method stops the unmark timer and destroys the
        /// arrow, so the selection handler and the timer can both call it.
        /// </summary>
        public void UnmarkButton(UiBoosterCellView boosterCellView)
        {
            if (_boosterUnmarkTimer != null)
            {
                _boosterUnmarkTimer.Dispose();
            }

            if (_arrowPointer != null)
            {
                Destroy(_arrowPointer);
                _arrowPointer = null;
            }
        }

        /// <summary>
        /// Assigns the layer to the transform and then, depth first, to every descendant.
        /// </summary>
        public static void ChangeLayersRecursively(Transform tr, int layer)
        {
            tr.gameObject.layer = layer;
            foreach (Transform child in tr)
            {
                ChangeLayersRecursively(child, layer);
            }
        }

        /// <summary>
        /// Filters the map's boosters by the same action requirements as InitBoostersView, plus the
        /// premium action chosen by how many paid add-move boosters have been used. Allowed UI
        /// boosters are split into free and paid. The result is true when an unused free booster
        /// exists and GetFreeSteps has players and passes its check, or when a paid booster exists
        /// and fewer than 3 paid uses happened. For example, with 3 paid uses and no free booster
        /// it returns false.
        /// </summary>
        private bool CheckFailedDialog()
        {
            var freeSteps = new GetFreeSteps();
            freeSteps.Init(StateManager);

            var boosters = MapModel.BattleView.Boosters;
            var userBoosters = new List<BoosterMatch3View>();
            var freeBoosters = new List<BoosterMatch3View>();

            foreach (var boosterName in boosters)
            {
                var boosterView = StateManager.Views.Match3View.BoosterMatch3View[boosterName];

                var allow = true;

                if (!string.IsNullOrEmpty(boosterView.UseAction))
                {
                    var boosterActionUse = StateManager.Player.Actions[boosterView.UseAction];
                    if (!boosterActionUse.Requirement.Check())
                    {
                        allow = false;
                    }
                }

                if (!string.IsNullOrEmpty(boosterView.BuyAction))
                {
                    var boosterActionBuy = StateManager.Player.Actions[boosterView.BuyAction];
                    if (!boosterActionBuy.Requirement.Check())
                    {
                        allow = false;
                    }
                }

                if (!string.IsNullOrEmpty(boosterView.UsePremiumAction))
                {
                    var boosterActionPremium = StateManager.Player.Actions[boosterView.UsePremiumAction];
                    if (!boosterActionPremium.Requirement.Check())
                    {
                        allow = false;
                    }
                }

                var boosterActionPremiumCounter = boosterView.GetUsePremiumAction(MapModel.CountUsedPayAddMovesBooster);
                if (!string.IsNullOrEmpty(boosterActionPremiumCounter))
                {
                    var boosterActionUse = StateManager.Player.Actions[boosterActionPremiumCounter];
                    if (!boosterActionUse.Requirement.Check())
                    {
                        allow = false;
                    }
                }

                if (boosterView.IsUiBooster && allow)
                {
                    if (boosterView.IsFree)
                    {
                        freeBoosters.Add(boosterView);
                    }
                    else
                    {
                        userBoosters.Add(boosterView);
                    }
                }
            }

            var outPutCondition = freeSteps.GetPlayers();
            return (freeBoosters.Count > 0 && !MapModel.IsUsedFreeBooster && outPutCondition.Count > 0 && freeSteps.Check()) ||
                   (userBoosters.Count > 0 && MapModel.CountUsedPayAddMovesBooster < 3);
        }

        /// <summary>
        /// Undoes what InitPveScreen and the intro set up, so Retry can run Init again on the same
        /// object. The base teardown runs last.
        /// </summary>
        protected override void OnDestroyed()
        {
            StopAllCoroutines();

            // StateManager and Display are checked first because teardown can run without them.
            if (StateManager != null && StateManager.Display != null)
            {
                StateManager.Display.DisableBatchBackground(this);

                StateManager.Display.BundlesLoader.OnFinishedAnimationOutAction -= OnVignetteHidden;
            }
            
            if (_pveBattle != null)
            {
                _pveBattle.Event.Detach(_pveBattle.BattleEvent.Started, OnStartBattle);
                _pveBattle.Event.Detach(_pveBattle.BattleEvent.Completed, OnBattleCompleted);
            }

            if (TasksStripDialog != null)
            {
                TasksStripDialog.DoDestroy(true);
            }

            TasksStripDialog = null;

            if (_levelTalk != null)
            {
                _levelTalk.DestroyWindow();
            }

            if (_timer != null)
            {
                _timer.Dispose();
            }

            _timer = null;

            if (_dialog != null)
            {
                _dialog.OnConfirmed -= OnConfirmClick;
            }

            base.OnDestroyed();
        }
    }
}
