/*
 * Runs the PvP battle screen from the opening layout to the end of the battle. Init reads the
 * Param dictionary (battle, replay, tutorial, slide and scenario flags), builds the resource grids
 * and buttons, creates a Match3Map and hands it to InitBattle, then either starts at once or waits
 * for the start button. StartGame points the quit button at a confirm-before-leaving handler,
 * starts the battle model and puts every building view into battle state. Each destroyed building
 * recounts completed tasks to light up to three stars and pay a one-time bonus per star, and the
 * win and fail handlers complete the battle and show their result dialog once. The next button
 * reopens this same screen with slide mode on, so the new screen slides the camera across from the
 * old field and this screen's OnDestroyed returns before its base teardown.
 */
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.time;
using Assets.framework.models.pvp_maps;
using Assets.game.match3.model;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using Assets.game.models.tasks;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager.display;
using Assets.game.views.Boosters;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using Assets.game.views.Field;
using Assets.game.views.Field.ElementsViews;
using Assets.game.views.Orientation;
using Assets.game.views.UiScenario;
using Assets.game.views.Widgets;
using Assets.game.Components;
using Assets.game.Components.ResourcesLoad;
using UnityEngine;
using Random = assets.framework.models.randoms.Random;

namespace Assets.game.views
{
    /// <summary>
    /// Extends the shared battle screen. It subscribes to the PvpBattle's Started and Completed
    /// events in Init and detaches them in OnDestroyed.
    /// </summary>
    public class UiPvPScreenView : UiBattleScreenView
    {
        /// <summary>
        /// Shown only on non-mobile horizontal screens; Init and OnChangeOrientation both apply
        /// this rule.
        /// </summary>
        public GameObject StarsObject;

        public UISprite Star1Sprite;
        public UISprite Star2Sprite;
        public UISprite Star3Sprite;

        #region buttons

        public GameObject StartButton;
        [HideInInspector]
        public UiButtonController NextButton;

        #endregion

        [HideInInspector]
        public UiPvPLimitedResourcesView GoldResources;
        [HideInInspector]
        public UiPvPLimitedResourcesView FoodResources;
        [HideInInspector]
        public UiStaticResourceView Crystals;

        [HideInInspector]
        public UiStaticResourceView LevelView;

        public System.Action OnBattleStarted;

        public UiConversationController HeroTalk = null;

        public UiConversationController CurrentTalkDialog { get; set; }

        public PvpOrientationController CurrentOrientation { get; private set; }

        private UIGrid _gridLeftResources;
        private UIGrid _gridRightResources;

        /// <summary>
        /// PvP rating taken from the "pvp" static resource when StartGame runs, before the battle
        /// can change it. Both result dialogs receive it as "oldPlayerRating".
        /// </summary>
        private int _playerRating;

        /// <summary>
        /// Set by StartGame or by the first exchange step, whichever comes first. It controls left
        /// grid visibility and lets OnConfirm choose between ending the battle and leaving the
        /// screen.
        /// </summary>
        private bool _battleStarted;
        /// <summary>
        /// When true, InitBattle is told to slide and OnDestroyed returns early, so the field is
        /// not destroyed when the next opponent's screen replaces this one.
        /// </summary>
        private bool _slideNextBattleScreen;

        /// <summary>
        /// This flag and the next one make the loss and victory dialogs show at most once, even if
        /// the end handlers run again.
        /// </summary>
        private bool _dialogLooseIsShowing;
        private bool _dialogWinIsShowing;

        private bool _star1Locked;
        private bool _star2Locked;
        private bool _star3Locked;

        private GameObject _quitButtonGo;
        private GameObject _startButton;

        private UiPvpLootView _lootView;

        /// <summary>
        /// True when Param has no "friend_id" or an empty one. It sets whether the next-opponent
        /// button is visible when created.
        /// </summary>
        private bool _activeNext;

        /// <summary>
        /// True from Init until the screen is ready or a GetFriend check fails. While it is set,
        /// OnNextClicked ignores clicks.
        /// </summary>
        private bool _isLoading;

        private UiGetFriendInPvPButtonView _getNextFriendButton;

        public UiScenarioPlayer ScenarioPlayer { get; private set; }
        public string PlayUiScenario { get; private set; }

        private PvpBattle _battle;
        /// <summary>
        /// Recorded moves from the "move" entry of the replay JSON, or null for a live battle. They
        /// are passed to InitBattle.
        /// </summary>
        private List<object> _replayMove;

        /// <summary>
        /// Loading dialog shown when GetFriend reports an available action. ShowNextBattle waits
        /// for its closing animation before switching screens.
        /// </summary>
        private UiDialogController _dialogLoader;

        public bool TutorialBattle { get; private set; }

        /// <summary>
        /// Param dictionary for the tutorial battle. ShowTutorialBattle adds keys to it and passes
        /// it back in as the next screen's Param.
        /// </summary>
        private Dictionary<string, object> _tutorialBattleParams;

        /// <summary>
        /// Count of star bonuses not yet paid, going from 3 down to 0. It lets BuildingDestoyed pay
        /// each star's points only once.
        /// </summary>
        private int _starsCount;

        /// <summary>
        /// Adds the background, tile and totem ship content sources to the base list so they load
        /// with the rest of the screen.
        /// </summary>
        protected override List<string> GetResources()
        {
            List<string> resources = base.GetResources();
            resources.AddRange(new List<string>
                {
                    StateManager.Views.ContentsView[BackgroundView.Background].Source,
                    StateManager.Views.ContentsView[BackgroundView.Tile].Source,
                    StateManager.Views.ContentsView["totems_ship"].Source
                });
            return resources;
        }

        protected override void Init()
        {
            base.Init();

            // Must come before InitResources and InitButtons, because both attach their objects to
            // this orientation's placers.
            CurrentOrientation = GetOrientation<PvpOrientationController>();

            _battle = (PvpBattle)Param["battle"];
            string complexity = string.Empty;

            if (Param.ContainsKey("isSlide"))
            {
                SetSlideMode((bool)Param["isSlide"]);
            }

            if (Param.ContainsKey("complexity_tutorial"))
            {
                complexity = Param["complexity_tutorial"] as string;
            }

            // With no friend id, the next-opponent button starts visible.
            _activeNext = !Param.ContainsKey("friend_id") || string.IsNullOrEmpty((string)Param["friend_id"]);

            _battle.Event.Attach(_battle.PvpBattleEvent.Started, OnStartBattle, "uiBattleScreenView -> StartBattle");
            _battle.Event.Attach(_battle.PvpBattleEvent.Completed, OnBattleCompleted, "uiPvEScreenView -> Init");

            StarsObject.SetActive(!ScreenInfo.IsMobile && ScreenInfo.IsHorizontal);

            Star1Sprite.enabled = false;
            Star2Sprite.enabled = false;
            Star3Sprite.enabled = false;

            // Resets the star bonus countdown so all three bonuses can be paid in this battle.
            _starsCount = 3;

            InitResources();
            InitButtons();

            // NextButton only exists after InitButtons, so this lookup has to follow it.
            _getNextFriendButton = NextButton.GetComponent<UiGetFriendInPvPButtonView>();

            // The player's live "match3" random by default. A replay below replaces it with a
            // recorded state.
            Random randomData = StateManager.Player.Randoms["match3"];

            if (Param.ContainsKey("tutorialBattleParams"))
            {
                _tutorialBattleParams = Param["tutorialBattleParams"] as Dictionary<string, object>;
            }

            _replayMove = null;
            // A replay JSON object holds "move" (the move list) and "random" (random id mapped to
            // its saved state).
            if (Param.ContainsKey("replay"))
            {
                var replayJson = (string)Param["replay"];

                var replayData = fastJSON.JSON.Instance.Parse(replayJson);
                _replayMove = (List<object>)(((Dictionary<string, object>) replayData)["move"]);
                var randomsData = (Dictionary<string, object>)(((Dictionary<string, object>) replayData)["random"]);

                RawNode newNode = null;
                var randomId = string.Empty;
                // Only the last enumerated pair is kept. With one entry, say key "a", randomId
                // becomes "a" and newNode wraps its value; with no entries, randomId stays empty
                // and newNode null.
                foreach (var kp in randomsData)
                {
                    newNode = new RawNode(kp.Value);
                    randomId = kp.Key;
                }
                
                var node = StateManager.Repositories.Get("randoms").GetNode(randomId);
                // Builds the random from the repository node plus the recorded state, so the
                // replayed field draws from the saved sequence instead of the player's current
                // one.
                randomData = new Random(randomId, node, newNode, null, null);
            }

            if (Param.ContainsKey("showTalkDialog"))
            {
                var stepId = 0;
                if (Param.ContainsKey("talkDialogStep"))
                {
                    stepId = (int)Param["talkDialogStep"];
                }
                // The conversation opens after a one-second delay, starting at "talkDialogStep"
                // when given, otherwise step 0.
                StartCoroutine(ShowTutorialTalk((string)Param["showTalkDialog"], 1f, stepId));
            }

            TutorialBattle = false;
            if (Param.ContainsKey("tutorialBattle"))
            {
                TutorialBattle = (bool)Param["tutorialBattle"];
            }

            if (Param.ContainsKey("showWithFadeIn"))
            {
                StateManager.Display.Vignette.ShowWithFadeVignette(null, 1.5f);
            }

            // The looping atmosphere sound starts only when it is not already playing, so sliding
            // from one PvP screen to the next does not restart it.
            if (!StateManager.SoundManager.CheckIfPlaying("builder_island_atmosphere"))
            {
                StateManager.SoundManager.PlayFxSound("builder_island_atmosphere", ChannelType.Center, LoopType.CrossFade, -1, 1);
            }

            // Stays true until the screen is ready or one of the failure callbacks below clears
            // it. This blocks repeat opponent requests.
            _isLoading = true;
            _getNextFriendButton.Init(
                    StateManager, 
                    string.Empty,
                    _battle == null ? null : _battle.CurrentHero,
                    false, 
                    true);
            // A found opponent reaches ShowNextBattle with the new screen's Param. A price,
            // requirement or shield check that fails only clears the loading flag.
            _getNextFriendButton.GetFriend.OnLoaded += ShowNextBattle;
            _getNextFriendButton.GetFriend.OnPriceCheckFalse += delegate
                {
                    _isLoading = false;
                };
            _getNextFriendButton.GetFriend.OnRequirementCheckFalse += delegate
                {
                    _isLoading = false;
                };
            _getNextFriendButton.GetFriend.OnShieldCheckFalse += delegate
            {
                _isLoading = false;
            };
            _getNextFriendButton.GetFriend.OnAvailableAction += delegate
                {
                    _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
                };

            var map = new Match3Map(
                GameTypes.PvpBattle, 
                StateManager,
                (Assets.game.modelsView.pve_maps.zones.battles.BattleView)Param["battleView"],
                randomData,
                UIRoot.list[0],
                ((Assets.game.modelsView.pve_maps.zones.battles.BattleView)Param["battleView"]).Stars,
                true);
            SetMapModel(map);

            var division = StateManager.Player.CurrentDivision;
            // A normal battle looks up difficulty by the division's Vdiv as a string. A tutorial
            // battle uses "complexity_tutorial", which stays empty if that key is absent.
            var comp = !TutorialBattle ? _battle.PvpDifficulty.Get(division.Vdiv.ToString()) : complexity;
            MapModel.SetComplexity(comp);

            InitBattle(false, 0, _replayMove, _slideNextBattleScreen);

            // The loot view is created only for a live battle, not for a replay.
            if (!Param.ContainsKey("replay") && _battle != null)
            {
                _lootView = StateManager.Display.AddChild(CurrentOrientation.LootPlacer, "UIPVP_LootView", true).
                    GetComponent<UiPvpLootView>();
                _lootView.Init(StateManager, _battle, Field);
            }

            // Town hall avatars can only be attached once the field has placed its elements.
            // HideAvatarView removes this handler when the battle starts.
            Field.OnSetElementsEnd += InitTownhallAvatarView;

            // When sliding in from an old field, quit and next stay hidden until
            // OnFieldViewAnimationFinished shows them again, and any open dialog is closed.
            if (OldField != null)
            {
                _quitButtonGo.SetActive(false);
                NextButton.gameObject.SetActive(false);

                if (StateManager.Display.CurrentDialog != null)
                {
                    StateManager.Display.CurrentDialog.Hide();
                }
            }

            Field.AnimateDestroyBuildingAction += BuildingDestoyed;

            if (Param.ContainsKey("autoStart") && (bool)Param["autoStart"])
            {
                StartGame();
            }
            else
            {
                // If the tavern dialog is open, the hero conversation waits until that dialog is
                // destroyed so the two do not overlap.
                var dialogs = StateManager.Display.GetOpenDialogs();
                var dialogLoader = dialogs.Find(item => item.Id == "UITavern");

                if (dialogLoader != null)
                {
                    dialogLoader.OnDestroyedDialog += ShowHeroView;
                }
                else
                {
                    ShowHeroView();
                }
            }

            // Added on every Init. InitScenario is called only when a "playUIScenario" id is
            // supplied.
            ScenarioPlayer = gameObject.AddComponent<UiScenarioPlayer>();

            if (Param.ContainsKey("playUIScenario"))
            {
                PlayUiScenario = (string)Param["playUIScenario"];
                InitScenario(PlayUiScenario);
                ScenarioPlayer.PlayStep("0");

                // Marks the next-opponent button as being part of the tutorial scenario.
                _getNextFriendButton.IsTutorial = true;
            }
            else
            {
                PlayUiScenario = string.Empty;
            }

            // Applies the orientation layout once, after every placed object exists.
            OnChangeOrientation();
        }

        protected override void OnChangeOrientation()
        {
            base.OnChangeOrientation();

            // Fetched again because the placers differ between orientations.
            CurrentOrientation = GetOrientation<PvpOrientationController>();

            StarsObject.SetActive(!ScreenInfo.IsMobile && ScreenInfo.IsHorizontal);

            _gridLeftResources.transform.SetParent(CurrentOrientation.LeftResourcesPlacer.transform, false);
            // Visible before the battle starts, and after it starts only in vertical layout. For
            // example, horizontal and started gives false.
            _gridLeftResources.gameObject.SetActive((!ScreenInfo.IsHorizontal && _battleStarted) || !_battleStarted);
            _gridRightResources.transform.SetParent(CurrentOrientation.RightResourcesPlacer.transform, false);

            _quitButtonGo.GetComponent<UiButtonController>().OnChangeOrientation(CurrentOrientation.HomeButtonPlacer);
            _startButton.GetComponent<UiButtonController>().OnChangeOrientation(CurrentOrientation.StartButtonPlacer);

            NextButton.OnChangeOrientation(CurrentOrientation.NextButtonPlacer);

            if (_lootView != null)
            {
                _lootView.OnChangeOrientation(CurrentOrientation.LootPlacer);
            }

            if (BoostersView != null)
            {
                BoostersView.ChangeOrientation(CurrentOrientation.BoostersPlacer);
            }
        }

        public PvpBattle GetCurrentBattle()
        {
            return _battle;
        }

        /// <summary>
        /// Opens a hero conversation only for non-tutorial battles that have a hero. If a
        /// conversation is already open, it is reused as HeroTalk instead of opening a second one.
        /// </summary>
        private void ShowHeroView()
        {
            if (!TutorialBattle && _battle.CurrentHero != null)
            {
                if (StateManager.Display.CurrentConversationController == null)
                {
                    if (_battle.CurrentHero.JustUpgraded)
                    {
                        // For example, hero "h" at level "2" gives "new_boosters_hero_h_level_2".
                        // An upgraded hero's talk is shown on mobile as well.
                        var id = "new_boosters_hero_" + _battle.CurrentHero.Id + "_level_" + _battle.CurrentHero.CurrentLevel.Id;
                        HeroTalk = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                        {
                            {"conversationId", id},
                            {"startId", 0}
                        });
                    }
                    else if (!ScreenInfo.IsMobile)
                    {
                        // The regular before-battle talk is skipped on mobile.
                        var id = "before_pvp_hero_" + _battle.CurrentHero.Id;
                        HeroTalk = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                        {
                            { "conversationId", id },
                            { "startId", 0 }
                        });
                    }
                }
                else
                {
                    HeroTalk = StateManager.Display.CurrentConversationController;
                }
            }
        }

        public void InitScenario(string scenarioId)
        {
            // Links the player to the "pvp_screen" scenario with this id. ScenarioPlayer must
            // already be added, which Init does before calling this.
            PlayUiScenario = scenarioId;
            ScenarioPlayer.Init(StateManager, "pvp_screen", scenarioId);
            LinkButtonsToScenario(ScenarioPlayer);
        }

        /// <summary>
        /// Right grid: gold and food limited resources in a vertical column with 80-unit rows. Left
        /// grid: the PvP rating with 110-unit rows. Each grid is repositioned after its children
        /// are added.
        /// </summary>
        private void InitResources()
        {
            /* Инициализация правого грида. */
            var gridGo = NGUITools.AddChild(CurrentOrientation.RightResourcesPlacer);
            gridGo.name = "Grid";

            _gridRightResources = gridGo.AddComponent<UIGrid>();
            _gridRightResources.cellHeight = 80;
            _gridRightResources.cellWidth = 110f;
            _gridRightResources.arrangement = UIGrid.Arrangement.Vertical;
            _gridRightResources.sorting = UIGrid.Sorting.Alphabetic;
            _gridRightResources.pivot = UIWidget.Pivot.Top;
            // Hidden children take no grid cell, so Reposition closes the gap they would leave.
            _gridRightResources.hideInactive = true;

            GoldResources = StateManager.Display.AddChild(
                _gridRightResources.gameObject,
                "UiPvPLimitedResourceView").GetComponent<UiPvPLimitedResourcesView>();
            GoldResources.Init(StateManager, StateManager.Player.LimitedResources["gold"]);

            FoodResources = StateManager.Display.AddChild(
                _gridRightResources.gameObject,
                "UiPvPLimitedResourceView").GetComponent<UiPvPLimitedResourcesView>();
            FoodResources.Init(StateManager, StateManager.Player.LimitedResources["food"]);

            _gridRightResources.Reposition();

            /* Инициализация левого грида. */
            gridGo = NGUITools.AddChild(CurrentOrientation.LeftResourcesPlacer);
            gridGo.name = "Grid";

            _gridLeftResources = gridGo.AddComponent<UIGrid>();
            _gridLeftResources.cellHeight = 110f;
            _gridLeftResources.cellWidth = 110f;
            _gridLeftResources.arrangement = UIGrid.Arrangement.Vertical;
            _gridLeftResources.sorting = UIGrid.Sorting.Alphabetic;
            _gridLeftResources.pivot = UIWidget.Pivot.Top;
            _gridLeftResources.hideInactive = true;

            var levelViewGO = StateManager.Display.AddChild(
                _gridLeftResources.gameObject,
                "UiStaticResourceNBView");
            LevelView = levelViewGO.GetComponent<UiStaticResourceView>();
            LevelView.Init(
                StateManager,
                StateManager.Player.StaticResources["pvp"]);

            _gridLeftResources.Reposition();
        }

        /// <summary>
        /// Creates the quit, next-opponent and start buttons under their orientation placers and
        /// binds their click handlers. StartGame later switches the quit handler from OnHomeClicked
        /// to OnEndClicked.
        /// </summary>
        private void InitButtons()
        {
            // Mobile screens use their own quit button object.
            var buttonGoName = ScreenInfo.IsMobile ? "quit_button_mobile" : "quit_button";

            _quitButtonGo = StateManager.Display.AddChild(
                CurrentOrientation.HomeButtonPlacer,
                buttonGoName);
            var buttonController = _quitButtonGo.GetComponent<UiButtonController>();
            buttonController.Init(StateManager, null);
            UIEventListener.Get(_quitButtonGo).onClickCustom += OnHomeClicked;

            NextButton = StateManager.Display.AddChild(
                CurrentOrientation.NextButtonPlacer,
                "next_opponent_button").GetComponent<UiButtonController>();
            NextButton.gameObject.SetActive(_activeNext);
            NextButton.Init(StateManager, null);
            UIEventListener.Get(NextButton.gameObject).onClickCustom += OnNextClicked;

            var startbtnPlacer = CurrentOrientation.StartButtonPlacer.GetComponent<ButtonPlacer>();
            // The prefab name comes from the placer's settings, e.g. size "big" and type "red"
            // give "button_big_red".
            _startButton = StateManager.Display.AddChild(
                CurrentOrientation.StartButtonPlacer,
                "button_" + startbtnPlacer.ButtonSize + "_" + startbtnPlacer.ButtonType,
                true);
            _startButton.GetComponent<UiButtonTextController>().Init(StateManager, startbtnPlacer);
            _startButton.GetComponent<UiButtonTextController>().TextLabel.text =
                Localization.Get("ui-attack");
            UIEventListener.Get(_startButton).onClickCustom += OnStartClicked;
        }

        /// <summary>
        /// Boosters are skipped while the tutorial director is on. The tutorial can still call the
        /// public ShowBoostersView itself.
        /// </summary>
        private void InitBoostersView()
        {
            if (!StateManager.TutorialDirector.IsEnabled)
            {
                ShowBoostersView();
            }
        }

        /// <summary>
        /// Looks up a booster view for each booster id in the view model. The booster panel is
        /// always created, but it is initialised and filled only when its placer is active in this
        /// orientation.
        /// </summary>
        public void ShowBoostersView()
        {
            var bstView = new List<BoosterMatch3View>();

            foreach (var str in ViewModel.Boosters)
            {
                var boosterMatch3 = StateManager.Views.Match3View.BoosterMatch3View[str];
                bstView.Add(boosterMatch3);
            }

            BoostersView = StateManager.Display.AddChild(
                CurrentOrientation.BoostersPlacer,
                "UIBattleBoostersView").GetComponent<UiBoostersView>();
            if (CurrentOrientation.BoostersPlacer.activeSelf)
            {
                BoostersView.Init(StateManager, bstView, MapModel, Field, _battle);
                BoostersView.ShowAllBooster();
            }
        }

        /// <summary>
        /// Runs after the field places its elements. Each building whose model id contains
        /// "townhall", and which is a BuildingElementView, gets this battle's avatar and has it
        /// switched on.
        /// </summary>
        private void InitTownhallAvatarView()
        {
            var elements = Field.GetAllBuildingViews();
            foreach (var element in elements)
            {
                if (element.Model.Id.Contains("townhall"))
                {
                    var buildingView = element as BuildingElementView;
                    if (buildingView != null)
                    {
                        buildingView.InitAvatarView(_battle);
                        buildingView.ActivateAvatarView(true);
                    }
                }
            }
        }

        /// <summary>
        /// Stars equal the number of completed field tasks, recounted on each destroyed building
        /// and stored on the battle. Bonuses pay 100, 100 and 200 points. Example: 0 to 1 star pays
        /// 100 (count 3 to 2); a later jump to 3 stars in one call pays 100 then 200 (count 2 to 1
        /// to 0), 400 in total.
        /// </summary>
        private void BuildingDestoyed(BuildingElementBase building)
        {
            var stars = 0;
            foreach (TaskModel taskModel in Field.Model.Tasks)
            {
                if (taskModel.IsComplete)
                {
                    stars++;
                }
            }

            _battle.AmountStars = stars;

            // A sprite is enabled whenever its threshold is met, but the points for it are paid
            // only when the countdown is still at that step.
            if (stars > 0)
            {
                if (_starsCount == 3)
                {
                    _starsCount--;
                    if (Field.PvpScoreChanged != null) Field.PvpScoreChanged(new ScoreRecord{Points = 100});
                }
                Star1Sprite.enabled = true;
            }

            if (stars > 1)
            {
                if (_starsCount == 2)
                {
                    _starsCount--;
                    if (Field.PvpScoreChanged != null) Field.PvpScoreChanged(new ScoreRecord { Points = 100 });
                }
                Star2Sprite.enabled = true;
            }

            if (stars > 2)
            {
                if (_starsCount == 1)
                {
                    _starsCount--;
                    if (Field.PvpScoreChanged != null) Field.PvpScoreChanged(new ScoreRecord { Points = 200 });
                }
                Star3Sprite.enabled = true;
            }
        }

        /// <summary>
        /// Removes the avatar-init handler only for non-tutorial screens with a battle set, then
        /// switches off the avatar on every town hall building view.
        /// </summary>
        public void HideAvatarView()
        {
            if (!Param.ContainsKey("tutorialBattle") &&
                _battle is PvpBattle)
            {
                Field.OnSetElementsEnd -= InitTownhallAvatarView;
            }

            var elements = Field.GetAllBuildingViews();
            foreach (var element in elements)
            {
                if (element.Model.Id.Contains("townhall"))
                {
                    var buildingView = element as BuildingElementView;
                    if (buildingView != null)
                    {
                        buildingView.ActivateAvatarView(false);
                    }
                }
            }
        }

        /// <summary>
        /// Waits the given seconds and then opens the conversation at the given step. The
        /// controller is kept so other code can move the talk along.
        /// </summary>
        private IEnumerator ShowTutorialTalk(string talkId, float delay, int step = 0)
        {
            yield return new WaitForSeconds(delay);

            CurrentTalkDialog = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
            {
                {"conversationId", talkId},
                {"startId", step}
            });
        }

        /// <summary>
        /// Starts the battle. From here on, the quit button asks for confirmation before ending the
        /// battle.
        /// </summary>
        public void StartGame()
        {
            UIEventListener.Get(_quitButtonGo).onClickCustom -= OnHomeClicked;
            UIEventListener.Get(_quitButtonGo).onClickCustom += OnEndClicked;

            if (HeroTalk != null)
            {
                // Signals the open hero conversation that the battle has begun.
                HeroTalk.CheckPassCondition("battle_started");
            }

            _battle.Start();
            _battleStarted = true;

            // After the start, the rating grid is shown only in vertical layout, matching
            // OnChangeOrientation.
            _gridLeftResources.gameObject.SetActive(!ScreenInfo.IsHorizontal);
            InitBoostersView();

            if (Field != null)
            {
                // Avatars are turned off and the totems spawned before the building views switch
                // to battle state below.
                HideAvatarView();
                Field.StartBattle();
                Field.TotemShip.SpawnTotems();
            }

            StateManager.SoundManager.PlayFxSound("pvp_start", ChannelType.Center, LoopType.None, -1, 1f);

            StateManager.SoundManager.CrossFadePlaySound("battle", LoopType.Simple, 1f);

            if (Field != null)
            {
                var elements = Field.GetAllBuildingViews();
                foreach (var element in elements)
                {
                    element.SetState(ElementViewState.Battle);
                }
            }


            // The next button stays visible while a UI scenario runs, since the scenario may point
            // at it.
            if (string.IsNullOrEmpty(PlayUiScenario))
            {
                NextButton.gameObject.SetActive(false);
            }

            _startButton.SetActive(false);

            // Rating taken before any result, so the end dialogs can show the change.
            _playerRating = StateManager.Player.StaticResources["pvp"].Amount;

            if (!StateManager.TutorialDirector.IsEnabled)
            {
                _quitButtonGo.SetActive(true);
            }

            GameAnalyticsManager.SendDesignEvent("PvP:Start");
        }

        public void SetSlideMode(bool enabledItem)
        {
            _slideNextBattleScreen = enabledItem;
        }

        public void SetTutorialMode(bool isTutorial)
        {
            TutorialBattle = isTutorial;
        }

        /// <summary>
        /// Opens the victory dialog with the map and the pre-battle rating. The flag is set either
        /// way, so later calls do nothing.
        /// </summary>
        void ShowDialog()
        {
            if (!_dialogWinIsShowing)
            {
                StateManager.Display.ShowDialog("UIPVPVictoryDialog", new Dictionary<string, object>
                {
                    {"Match3Map", MapModel},
                    {"oldPlayerRating", _playerRating}
                });
            }

            _dialogWinIsShowing = true;
        }

        /// <summary>
        /// Scenario steps refer to these ids. Both next-button ids point at the same object.
        /// </summary>
        private void LinkButtonsToScenario(UiScenarioPlayer player)
        {
            player.LinkButton("start_button", _startButton);
            player.LinkButton("home_button", _quitButtonGo);
            player.LinkButton("next_button", NextButton.gameObject);
            player.LinkButton("next_button_placer", NextButton.gameObject);
            player.LinkButton("pvp_score", LevelView.gameObject);
        }

        /// <summary>
        /// While the tutorial director is on, this click only forces "tutor_pvp" difficulty and
        /// reports the click; the tutorial decides what happens next. Otherwise the battle starts
        /// at once, or after confirmation if the player still has a shield.
        /// </summary>
        public void OnStartClicked(GameObject go)
        {
            if (StateManager.TutorialDirector.IsEnabled)
            {
                MapModel.SetComplexity("tutor_pvp");
                StateManager.TutorialDirector.SkipCondition("start_battle_button_clicked");
            }
            else
            {
                var shieldRes = StateManager.Player.TimeResources["shield"];
                var unixTime = (int) TimeValue.GetUnixTime();

                // The shield amount is treated as an expiry in unix seconds. For example, amount
                // 1000 at time 900 is still active, so the player is asked to confirm losing it.
                if (unixTime < shieldRes.Amount)
                {
                    var dialog = StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>()
                    {
                        {"title", "ui-are_you_sure"},
                        {"text", "ui-shield_reset"}
                    });

                    dialog.OnConfirmed += confirmed =>
                    {
                        if (confirmed)
                        {
                            StartGame();
                        }
                    };
                }
                else
                {
                    StartGame();
                }
            }
        }

        /// <summary>
        /// Before the battle starts this leaves right away: OnConfirm(true) with no battle running
        /// opens the main screen.
        /// </summary>
        public void OnHomeClicked(GameObject go)
        {
            OnConfirm(true);
        }

        /// <summary>
        /// Mid-battle quit with Quit and Resume buttons, shown in reversed positions. A confirmed
        /// answer reaches OnConfirm.
        /// </summary>
        public void OnEndClicked(GameObject go)
        {
            var dialog = StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>()
            {
                {"title", "ui-quit_battle_question"},
                {"text", "ui-are_you_sure_cancel_battle"},
                {"yesButtonText", "ui-quit"},
                {"noButtonText", "ui-resume"},
                {"yesButtonColor", ButtonColor.Red},
                { "noButtonColor", ButtonColor.Yellow},
                { "isReversePosition", true}
            });

            dialog.OnConfirmed += OnConfirm;
        }

        /// <summary>
        /// Ignores a declined confirmation. During a battle it ends the battle as a win if the
        /// field already meets the victory condition, otherwise as game over. Before a battle it
        /// opens the main screen.
        /// </summary>
        private void OnConfirm(bool isConfirmed)
        {
            if (isConfirmed)
            {
                if (HeroTalk != null)
                {
                    HeroTalk.Hide();
                    HeroTalk = null;
                }

                if (_battleStarted)
                {
                    if (MapModel.VictoryCondition(Field.Model))
                    {
                        MapModel.Win();
                    }
                    else
                    {
                        MapModel.GameOver();
                    }
                }
                else
                {
                    // Cleared so OnDestroyed does the full teardown instead of keeping the field
                    // for a slide.
                    _slideNextBattleScreen = false;
                    StateManager.Display.ShowScreen("UIMainScreenView");
                }            
            }
        }

        /// <summary>
        /// Slide mode is set first so that, when the next screen replaces this one, OnDestroyed
        /// keeps the field. The tutorial path builds its battle from stored params; the normal path
        /// asks GetFriend, whose OnLoaded callback then opens the new screen.
        /// </summary>
        private void OnNextClicked(GameObject go)
        {
            SetSlideMode(true);

            if (StateManager.TutorialDirector.IsEnabled)
            {
                _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
                ShowTutorialBattle();
            }
            else
            {
                if (!_isLoading)
                {
                    DetachScreenInfo();

                    // Gives GetFriend this field so the next screen can slide in from it.
                    _getNextFriendButton.GetFriend.SetSlide(true, Field);
                    _getNextFriendButton.OnButtonClick();
                }
            }
        }

        /// <summary>
        /// Uses the current field as the next screen's "oldField", forces the tutorial PvP scenario
        /// and flags the tutorial booster.
        /// </summary>
        public void ShowTutorialBattle()
        {
            _tutorialBattleParams["oldField"] = Field;
            _tutorialBattleParams["playUIScenario"] = "tutorial_pvp_screen_scenario";
            _tutorialBattleParams["tutorialBooster"] = true;
            ShowNextBattle(_tutorialBattleParams);
        }

        /// <summary>
        /// With a loading dialog open, the screen switch waits for the dialog's closing animation
        /// to end; otherwise it happens at once. The new screen is this same view with the given
        /// Param.
        /// </summary>
        private void ShowNextBattle(Dictionary<string, object> param)
        {
            if (_dialogLoader != null)
            {
                var dialog = _dialogLoader as UILoadingBattleDialog;
                dialog.OnFinishAnimation += () => StateManager.Display.ShowScreen("UIPvPScreenView", param);
                dialog.StopAnimation();
            }
            else
            {
                StateManager.Display.ShowScreen("UIPvPScreenView", param);
            }
        }

        protected override void OnAllElementInited()
        {
            // A screen arriving from an old field slides in, and the start button is shown when
            // the slide begins. Otherwise the screen is ready now: loading ends, and the start
            // button appears unless auto-start is set.
            if (OldField != null && IsSlide)
            {
                SlideScreen();
            }
            else
            {
                _isLoading = false;
                _getNextFriendButton.SetScreenReady(true);
                if (!Param.ContainsKey("autoStart") || !(bool) Param["autoStart"])
                {
                    _startButton.SetActive(true);
                }
            }

            base.OnAllElementInited();
        }

        /// <summary>
        /// Waits "delayBeforeSlide" seconds if supplied, otherwise none, before sliding.
        /// </summary>
        private void SlideScreen()
        {
            var delay = 0f;
            if (Param.ContainsKey("delayBeforeSlide"))
            {
                delay = (float)Param["delayBeforeSlide"];
            }
            StartCoroutine(SlideDelay(delay));
        }

        /// <summary>
        /// Hides the background edges where the two fields meet, then, after the delay and a frame,
        /// moves the totem ship over from the old field and fades the old clouds. The camera then
        /// moves 2048 units right, e.g. x 0 to 2048, and OnFieldViewAnimationFinished runs when it
        /// stops.
        /// </summary>
        private IEnumerator SlideDelay(float delay = 0f)
        {
            OldField.BackgroundController.RightBack.SetActive(false);
            Field.BackgroundController.LeftBack.SetActive(false);

            yield return new WaitForSeconds(delay);
            yield return new WaitForEndOfFrame();

            Field.TotemShip.SendToNextIsland(OldField.TotemShip.gameObject.transform.localPosition);
            Destroy(OldField.TotemShip.gameObject);

            var oldClouds = OldField.GetComponentsInChildren<UiAnyObjectMover>();
            if (oldClouds != null)
            {
                foreach (var item in oldClouds)
                {
                    item.FadeToAlpha(true, 1f);
                }
            }

            yield return new WaitForEndOfFrame();

            var tweenScreenPos = TweenPosition.Begin(GameCamera, SlideAnimationTime, new Vector3(GameCameraTransform.localPosition.x + 2048f, 0f, 0f));
            tweenScreenPos.method = UITweener.Method.EaseInOut;
            tweenScreenPos.AddOnFinished(OnFieldViewAnimationFinished);

            _isLoading = false;

            if (!Param.ContainsKey("autoStart") || !(bool) Param["autoStart"])
            {
                _startButton.SetActive(true);
            }
        }

        /// <summary>
        /// Shows the controls hidden during the slide, but only if the battle has not started yet;
        /// the quit button stays hidden during the tutorial.
        /// </summary>
        protected override void OnFieldViewAnimationFinished()
        {
            base.OnFieldViewAnimationFinished();

            if (_battleStarted)
            {
                return;
            }

            Field.BackgroundController.LeftBack.SetActive(true);
            NextButton.gameObject.SetActive(true);
            _quitButtonGo.SetActive(!StateManager.TutorialDirector.IsEnabled);
            _getNextFriendButton.SetScreenReady(true);
        }

        /// <summary>
        /// Stops field animations in every case. A replay gets no loss dialog. Otherwise the map is
        /// marked failed and the loss dialog opens once, with the pre-battle rating.
        /// </summary>
        protected override void OnBattleGameover(CoreParams cp, IModelParams modelParams)
        {
            if (Field != null)
            {
                Field.StopAllAnimation();
            }

            // Если это разбор боя, на окно лузер не надо
            if (Param.ContainsKey("replay")) return;

            if (!_dialogLooseIsShowing)
            {
                MapModel.Fail();

                StateManager.Display.ShowDialog(
                    "UIPVPLooseDialog",
                    new Dictionary<string, object>
                    {
                        { "Match3Map", MapModel },
                        { "oldPlayerRating", _playerRating }
                    });
            }

            _dialogLooseIsShowing = true;
        }

        /// <summary>
        /// The first exchange step counts as the battle start if StartGame was not called, and
        /// hides the next and start buttons. Later steps do nothing.
        /// </summary>
        protected override void OnExchangeStep(CoreParams cp, IModelParams modelParams)
        {
            if (_battleStarted)
            {
                return;
            }

            NextButton.gameObject.SetActive(false);
            _startButton.SetActive(false);
            _battleStarted = true;
        }

        /// <summary>
        /// After the base handling, notifies the OnBattleStarted subscriber, if any.
        /// </summary>
        protected override void OnStartBattle(CoreParams cp, IModelParams param)
        {
            base.OnStartBattle(cp, param);

            if (OnBattleStarted != null)
            {
                OnBattleStarted();
            }
        }

        /// <summary>
        /// Sends the "PvP:Fail" analytics event. For the tutorial, when the "pvp_start_d" version
        /// check passes, it also skips a condition and runs the fake resource action. It then
        /// completes the battle as a loss with the score, crushed buildings, replay and factor from
        /// the game-over params.
        /// </summary>
        protected override void OnBattleFailed(CoreParams cp, IModelParams modelParams)
        {
            GameAnalyticsManager.SendDesignEvent("PvP:Fail");

            if (StateManager.TutorialDirector.IsEnabled
                && StateManager.Player.Versions.Check("pvp_start_d"))
            {
                StateManager.TutorialDirector.SkipCondition("pvp_fake_add_resources");
                StateManager.Player.Actions["tutorial_fake_add_resources"].Make();
            }

            base.OnBattleFailed(cp, modelParams);

            var battleParams = modelParams as BattleGameOverParams;

            if (Field != null)
            {
                Field.StopAllAnimation();
            }

            _battle.Complete(battleParams.Score, battleParams.CrushedBuildings, battleParams.Replay, false, battleParams.FuuuFactor);
        }

        /// <summary>
        /// Same steps as a loss, but sends "PvP:Victory", completes the battle as won and then
        /// shows the victory dialog.
        /// </summary>
        protected override void OnBattleWon(CoreParams cp, IModelParams modelParams)
        {
            GameAnalyticsManager.SendDesignEvent("PvP:Victory");

            if (StateManager.TutorialDirector.IsEnabled
                && StateManager.Player.Versions.Check("pvp_start_d"))
            {
                StateManager.TutorialDirector.SkipCondition("pvp_fake_add_resources");
                StateManager.Player.Actions["tutorial_fake_add_resources"].Make();
            }

            base.OnBattleWon(cp, modelParams);

            var battleParams = modelParams as BattleGameOverParams;

            if (Field != null)
            {
                Field.StopAllAnimation();
            }

            _battle.Complete(battleParams.Score, battleParams.CrushedBuildings, battleParams.Replay, true, battleParams.FuuuFactor);
            
            ShowDialog();
        }

        /// <summary>
        /// Releases the hero talk, the start subscriber and the battle event handlers first. With
        /// no field it stops there.
        /// </summary>
        protected override void OnDestroyed()
        {
            if (HeroTalk != null)
            {
                HeroTalk.Hide();
                HeroTalk = null;
            }
            OnBattleStarted = null;
            _getNextFriendButton = null;

            if (_battle != null)
            {
                _battle.Event.Detach(_battle.PvpBattleEvent.Started, OnStartBattle);
                _battle.Event.Detach(_battle.PvpBattleEvent.Completed, OnBattleCompleted);
            }

            if (Field == null)
            {
                return;
            }

            Field.AnimateDestroyBuildingAction -= BuildingDestoyed;

            // When sliding to the next screen, it returns here, so neither the old field nor the
            // base teardown is destroyed.
            if (_slideNextBattleScreen)
            {
                return;
            }

            if (OldField != null)
            {
                OldField.DoDestroy();
            }
            OldField = null;
            base.OnDestroyed();
        }
    }
}
