/*
 * Runs the PvP victory dialog. Init reads the battle from the current PvP screen, builds the
 * buttons and top lists, starts the win sound, and starts the InitRewards coroutine, which reveals
 * the rewards and stars one after another. If the player has friends and the new rating beats the
 * friend's, a BattleRatingView is prepared, and the first continue click swaps the rewards for the
 * rating; otherwise a single click leaves. Leaving posts the win story at most once, then opens
 * the rate-us dialog or the main screen. Login, connection and profile callbacks are subscribed in
 * Init and removed in OnDestroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.map;
using Assets.framework.models.pvp_maps;
using Assets.framework.models.ratings;
using Assets.framework.models.social_connect;
using Assets.game.Components.SocialAuth;
using Assets.game.match3.model;
using Assets.game.modelsView.resources;
using Assets.game.modelsView.social;
using Assets.game.stateManager;
using Assets.game.views;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs.ratings;
using Assets.game.views.Dialogs.topList;
using UnityEngine;
using assets.framework.models.resources.staticResources;

namespace Assets.game.Components
{
    public class UiPvPVictoryController : UiDialogSocialController
    {
        public GameObject ContinueBigButtonPlacer;
        public GameObject UserStoryPlacer;
        public UIToggle FbStoryToggle;
        public UIWidget RewardObjWidget;
        public UIGrid GridReward;
        public UiPvpAwardView Resource;
        public GameObject BottomButtonsPlacer;
        public GameObject ShareButtonPlacer;
        public GameObject ContinueButtonPlacer;
        public Animator[] StarsAnimator;

        public GameObject RatingPlacer;
        public GameObject TopListPlacerHorizontal;
        public GameObject TopListPlacerVertical;

        /// <summary>
        /// Set once the battle music has started, so PlayBattleSound does its work only once,
        /// whichever caller reaches it first.
        /// </summary>
        private bool _isFadeUp;
        /// <summary>
        /// Blocks OnOkClicked while the rating fade runs and after the exit path has begun; only
        /// OnRatingShow clears it.
        /// </summary>
        private bool _buttonLock;
        /// <summary>
        /// True when no rating reveal is pending; it decides whether a continue click reveals the
        /// rating or leaves the dialog.
        /// </summary>
        private bool _isRatingShown;
        /// <summary>
        /// True when the player overtook a friend; OnPlayerSocialLoaded then also loads that
        /// friend's profile for the overrun post.
        /// </summary>
        private bool _isOverrun;

        private PvpBattle _pvpBattle;
        private BattleRatingView _ratingView;
        private UiButtonTextController _inviteButton;
        private UiButtonTextController _shareButton;
        private UiTopListController _topControllerHorizontal;
        private UiTopListController _topControllerVertical;
        /// <summary>
        /// Each InitRatings call replaces it, so after Init it holds the view built for the
        /// vertical top list.
        /// </summary>
        private PvpTopListView _topView;
        private FriendRating _friendRating;
        private ISocialInfo _playerSocialInfo;
        private ISocialInfo _friendSocialInfo;
        private bool _inviteButtonlock;
        /// <summary>
        /// Maps a resource key to an amount computed from the crushed buildings; it is shown in
        /// InitRewards and passed to the next screen as the reward.
        /// </summary>
        private Dictionary<string, int> _rewardResources;
        private bool _shareLock;

        private UiDialogController _dialogLoader;
        private bool _facebookConnected;
        Timer _timerDialog;
        private bool _isLogging;
        /// <summary>
        /// _hideLoadedDialog asks the loading dialog to hide as soon as it appears, and
        /// _isShowLoadedDialog records that it has already appeared; together they handle a hide
        /// request that arrives before the dialog's OnShow.
        /// </summary>
        private bool _hideLoadedDialog;
        private bool _isShowLoadedDialog;
        
        private bool _isFbStoryPosted;
        private SocialAttachment _socialAttachment;

        private ISocialService _socialService;
        
        protected override void Init()
        {
            base.Init();

            // Param must hold a Match3Map under this key and the current screen must be a
            // UiPvPScreenView, or the following lines throw.
            Match3Map map = Param["Match3Map"] as Match3Map;
            UiPvPScreenView battleScreenView = StateManager.Display.CurrentScreen as UiPvPScreenView;
            _pvpBattle = battleScreenView.GetCurrentBattle();
            _rewardResources = _pvpBattle.GetResourceAward(map.CrushedBuildings);
            // The close button stays hidden until either the rating turns out not to need a reveal
            // or OnRatingShow runs.
            DialogBackground.CloseButtonPlacer.SetActive(false);

            HeadLabel.text = Localization.Get("ui-enemy_broken");
            _socialService = StateManager.SocialServices.SocialService;
            // && binds tighter than ||, so this is true when connected, or on any platform that is
            // neither the editor nor mobile, whatever the connection.
            _facebookConnected = _socialService.IsConnected() || !Application.isEditor && !Application.isMobilePlatform;
            int maxTownhallLevel = 0;
            BuilderMap builderMap = StateManager.Player.BuilderMaps["0"];
            Assets.framework.models.buildings.BuildingTemplate buildingTemplate = builderMap.Buildings["townhall"];
            foreach (KeyValuePair<string, object> it in buildingTemplate.GetCollection())
            {
                Assets.framework.models.buildings.Building building = (Assets.framework.models.buildings.Building)it.Value;
                int townhallLevel = int.Parse(building.Level.Id);
                if (townhallLevel > maxTownhallLevel)
                {
                    maxTownhallLevel = townhallLevel;
                }
            }

            // InitButtons reads _facebookConnected, so it must run after that field is set.
            InitButtons();

            // When the win jingle stops, FadeUp switches over to the battle music.
            CrossFadeSource cf = StateManager.SoundManager.PlayFxSound("sound_win", ChannelType.Center, LoopType.None, -1, 1);
            cf.onStopped += FadeUp;
            StateManager.SoundManager.SoundFadeOut(0.5f);

            if (battleScreenView.HeroTalk != null)
            {
                battleScreenView.HeroTalk.Hide();
            }

            // The rewards appear over time inside a coroutine, so Init returns before they are all
            // shown.
            StartCoroutine(InitRewards(_pvpBattle, map, battleScreenView.TutorialBattle));

            int oldPlayerRating = Param.ContainsKey("oldPlayerRating") ? (int) Param["oldPlayerRating"] : StateManager.Player.StaticResources["pvp"].Amount;
            bool hasFriend = (StateManager.Ratings.FriendsPvpRatings.Count > 0);

            // Each orientation gets its own top list; UpdateTopListPosition then activates only
            // the one that matches the screen.
            InitRatings(TopListPlacerHorizontal, ref _topControllerHorizontal, TopListType.Horizontal);
            InitRatings(TopListPlacerVertical, ref _topControllerVertical, TopListType.Vertical);
          
            UpdateTopListPosition();
            if (hasFriend)
            {
                int newPlayerRating;
                int friendRating;
                // friendRating comes back as the friend's rating and is also handed to the rating
                // view as player_position.
                _topView.GetInfo(out newPlayerRating, out friendRating, out _friendRating);
               
                // Only a strictly higher rating counts as overtaking; with equal ratings, for
                // example 500 against 500, the else branch runs and shows the close button at
                // once.
                if (newPlayerRating > friendRating)
                {
                    GameObject go = StateManager.Display.AddChild(RatingPlacer, "BattleRatingView", false);
                    _ratingView = go.GetComponent<BattleRatingView>();
                    // The dialog supplies its own background, so the rating view's background is
                    // switched off; ShowRatingAnimation fades the view in later.
                    _ratingView.Background.SetActive(false);
                    _ratingView.Init(StateManager, new Dictionary<string, object>()
                    {
                        {"player_ponits", StateManager.Player.StaticResources["pvp"].Amount.ToString()},
                        {"player_position", friendRating},
                        {"friend_rating", _friendRating}
                    });
                    _isOverrun = true;
                }
                else
                {
                    DialogBackground.CloseButtonPlacer.SetActive(true);
                    _isRatingShown = true;
                }
            }
            else
            {
                DialogBackground.CloseButtonPlacer.SetActive(true);
                _isRatingShown = true;
            }
            
            ISocialService socialService = _socialService;
            socialService.OnChangeConnectionStatus += FacebookConnected;

            // Loads the player's social profile; OnPlayerSocialLoaded chooses the post attachment
            // and, in the overrun case, starts the friend's profile load.
            StateManager.AllUsers.Get(StateManager.Service.Uid, OnPlayerSocialLoaded);
            ScreenInfo.OnOrientationChange += OnResolutionChange;
        }

        /// <summary>
        /// Instantiates one top-list prefab under the given placer, returns its controller through
        /// ref, and adds an invite button and a connect button to it, showing one of them according
        /// to _facebookConnected. Each call overwrites _topView and _inviteButton.
        /// </summary>
        private void InitRatings(GameObject topListPlacer, ref UiTopListController topListController, TopListType type)
        {
            int oldPlayerRating = Param.ContainsKey("oldPlayerRating")
                ? (int) Param["oldPlayerRating"]
                : StateManager.Player.StaticResources["pvp"].Amount;
            string prefabTopList = type == TopListType.Horizontal ? "top_list" : "top_list_vertical";
            GameObject topListObj = StateManager.Display.AddChild(topListPlacer, prefabTopList);
            topListController = topListObj.GetComponent<UiTopListController>();
            _topView = new PvpTopListView(StateManager, topListController, new Dictionary<string, object>()
            {
                {"old_rating", oldPlayerRating},
                {"top_list_type", type}
            });

            ButtonPlacer buttonPlacer = topListController.InviteButtonPlacer.GetComponent<ButtonPlacer>();
            // The prefab name is built from the placer's ButtonSize and ButtonType, the same
            // pattern every button in this dialog uses.
            GameObject inviteGo = StateManager.Display.AddChild(topListController.InviteButtonPlacer,
                "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            _inviteButton = inviteGo.GetComponent<UiButtonTextController>();
            _inviteButton.Init(StateManager, buttonPlacer);
            _inviteButton.TextLabel.text = Localization.Get("ui-invite_friends");
            UIEventListener.Get(_inviteButton.gameObject).onClickCustom += SendAll;

            buttonPlacer = topListController.ConnectButtonPlacerPvp.GetComponent<ButtonPlacer>();
            UiButtonIconTextController connectButton = StateManager.Display.AddChild(topListController.ConnectButtonPlacerPvp,
                "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType)
                .GetComponent<UiButtonIconTextController>();
            connectButton.Init(StateManager, buttonPlacer);
            // The localized title is a format string whose placeholder takes the social service's
            // display name.
            connectButton.MiddleTextLabel.text = string.Format(Localization.Get("ui-connect-title"),
                _socialService.DisplayName);
            FillConnectToFbButton(connectButton);

            UIEventListener.Get(connectButton.gameObject).onClickCustom += ConnectToFacebook;
            topListController.InviteButtonPlacer.SetActive(_facebookConnected);
            topListController.ConnectButtonPlacerPvp.SetActive(!_facebookConnected);
        }

        private void OnResolutionChange()
        {
            UpdateTopListPosition();
        }

        /// <summary>
        /// A horizontal screen shows the horizontal list and moves the dialog 120 units left; a
        /// vertical screen shows the vertical list and moves the dialog 120 units up.
        /// </summary>
        private void UpdateTopListPosition()
        {
            TopListPlacerHorizontal.SetActive(ScreenInfo.IsHorizontal);
            TopListPlacerVertical.SetActive(!ScreenInfo.IsHorizontal);
            Widget.transform.localPosition = ScreenInfo.IsHorizontal ? new Vector3(-120, 0) : new Vector3(0, 120);
        }

        /// <summary>
        /// Mirrors the connection state on both top lists: the connect button while disconnected,
        /// the invite button while connected. It runs on the service's status event and directly
        /// after a successful bind.
        /// </summary>
        private void FacebookConnected(bool isConnected)
        {
            _topControllerHorizontal.ConnectButtonPlacerPvp.SetActive(!isConnected);
            _topControllerHorizontal.InviteButtonPlacer.SetActive(isConnected);
            _topControllerVertical.ConnectButtonPlacerPvp.SetActive(!isConnected);
            _topControllerVertical.InviteButtonPlacer.SetActive(isConnected);
        }

        /// <summary>
        /// Both continue buttons lead to OnOkClicked: the big one is visible first, and the one in
        /// the bottom row appears with the rating. The share button is added only when the config
        /// enables it and the battle is not the tutorial.
        /// </summary>
        private void InitButtons()
        {
            UiPvPScreenView battleScreenView = StateManager.Display.CurrentScreen as UiPvPScreenView;

            ButtonPlacer buttonPlacer = ContinueBigButtonPlacer.GetComponent<ButtonPlacer>();
            GameObject continueGo =
                StateManager.Display.AddChild(ContinueBigButtonPlacer,
                    "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            UiButtonTextController continueMenuButton = continueGo.GetComponent<UiButtonTextController>();
            continueMenuButton.Init(StateManager, buttonPlacer);
            continueMenuButton.TextLabel.text = Localization.Get("ui-resume");
            UIEventListener.Get(continueGo).onClickCustom += OnOkClicked;

            buttonPlacer = ContinueButtonPlacer.GetComponent<ButtonPlacer>();
            continueGo = StateManager.Display.AddChild(ContinueButtonPlacer,
                "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            continueMenuButton = continueGo.GetComponent<UiButtonTextController>();
            continueMenuButton.Init(StateManager, buttonPlacer);
            continueMenuButton.TextLabel.text = Localization.Get("ui-resume");
            UIEventListener.Get(continueGo).onClickCustom += OnOkClicked;

            ButtonPlacer buttonShareButtonPlacer = null;
            GameObject shareGo;

            if (!StateManager.Config.ShareButtonEnabled || battleScreenView.TutorialBattle)
            {
                ShareButtonPlacer.SetActive(false);
                // With no share button, the bottom continue button is moved to x = 0.
                ContinueButtonPlacer.transform.localPosition = new Vector3(0, ContinueButtonPlacer.transform.localPosition.y, ContinueButtonPlacer.gameObject.transform.localPosition.z);
                UserStoryPlacer.SetActive(false);
            }
            else
            {
                buttonShareButtonPlacer = ShareButtonPlacer.GetComponent<ButtonPlacer>();
                shareGo = StateManager.Display.AddChild(ShareButtonPlacer,
                    "button_" + buttonShareButtonPlacer.ButtonSize + "_" + buttonShareButtonPlacer.ButtonType);
                _shareButton = shareGo.GetComponent<UiButtonTextController>();
                _shareButton.Init(StateManager, buttonShareButtonPlacer);
                _shareButton.TextLabel.text = Localization.Get("ui-share");
                UIEventListener.Get(shareGo).onClickCustom += OnShareClicked;
                // The story toggle is offered only when connected and when the service allows user
                // stories.
                UserStoryPlacer.SetActive(_facebookConnected && _socialService.IsCanUserStory());
            }

            // The bottom row stays hidden until OnOkClicked starts the rating reveal.
            BottomButtonsPlacer.SetActive(false);
        }

        public void SendAll(GameObject go)
        {
            _socialService.ShowInviteBox();
        }

        /// <summary>
        /// Shows a loading dialog while the account is bound; LoggedSocial ends the logging state,
        /// and OnBindFacebookComplete hides the loader and, on success, updates the buttons.
        /// </summary>
        private void ConnectToFacebook(GameObject go)
        {
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
            _dialogLoader.OnShow += LoadingProgressShow;
            _isLogging = true;
            
            _socialService.BindAndLogin(true, LoggedSocial, OnBindFacebookComplete);
        }

        private void LoadingProgressShow()
        {
            // If a hide was requested before the loader finished showing, it is hidden now;
            // otherwise this records that it is visible, so later hides apply directly.
            _isShowLoadedDialog = !_hideLoadedDialog;
            if (_hideLoadedDialog && _dialogLoader != null)
                _dialogLoader.Hide();
        }

        /// <summary>
        /// Login has answered, so the fallback timer started on resume is no longer needed.
        /// </summary>
        private void LoggedSocial(bool b)
        {
            _isLogging = false;
            if (_timerDialog != null)
                _timerDialog.Dispose();
        }

        void OnApplicationPause( bool paused ) 
        {
            // On resume while a login is still pending, a Timer created with 2 calls
            // OnDisableProgressDialog to clear the loader in case no login callback ever arrives.
            if(!paused && _isLogging) //Resume 
                _timerDialog = Timer.Create(2, OnDisableProgressDialog, true);
        }
        
        void OnDisableProgressDialog()
        {
            _isLogging = false;
            // This becomes true only if the loader has not shown yet, so LoadingProgressShow can
            // hide it when it appears.
            _hideLoadedDialog = !_isShowLoadedDialog;
            if (_dialogLoader != null)
                _dialogLoader.Hide();
        }        

        private void OnBindFacebookComplete(bool obj)
        {
            _hideLoadedDialog = !_isShowLoadedDialog;
            if (_dialogLoader != null)
                _dialogLoader.Hide();
            // Only a successful bind switches the top lists to invite buttons; after a failure the
            // connect buttons stay.
            if (obj)
            {
                FacebookConnected(true);
                _facebookConnected = true;
            }
        }

        private void PlayBattleSound()
        {
            if (!_isFadeUp)
            {
                _isFadeUp = true;
                StateManager.SoundManager.PlaySound("battle", LoopType.CrossFade);
                StateManager.SoundManager.SoundFadeIn(0.5f);
            }
        }

        private void FadeUp(CrossFadeSource obj)
        {
            // Unsubscribing first makes this handler run only once for this sound source.
            obj.onStopped -= FadeUp;
            PlayBattleSound();
        }

        /// <summary>
        /// Lays the rewards out as a centred row, with the rating reward in the first cell and each
        /// positive resource in the following cells, waiting 0.6 s before each. After 1 s it
        /// triggers one star per earned star, 0.25 s apart.
        /// </summary>
        private IEnumerator InitRewards(PvpBattle PvpBattle, Match3Map map, bool tutorialBattle)
        {
            int length = _rewardResources.Count + 1;
            int gridCellWidth = (int) GridReward.cellWidth;
            // This is the offset of the first cell, so the row centres on zero; length counts the
            // rating cell plus every resource entry. With cellWidth 100 and three resources,
            // length is 4, (400 - 100) / 2 = 150, and the cells sit at -150, -50, 50 and 150.
            float firstPos = -((gridCellWidth*length - gridCellWidth)/2);
            float i = 1;

            // The copies of Resource are given the grid's layer so they match the other children
            // of the grid.
            if (GridReward.gameObject.layer != Resource.gameObject.layer)
            {
                NGUITools.SetLayer(Resource.gameObject, GridReward.gameObject.layer);
            }

            yield return new WaitForSeconds(0.6f);
            RewardBuilder rewardRaiting = PvpBattle.WinRewardPvp;
            // The rating resource id is read from the reward's resolved path and used to look up
            // its icon view.
            string nameRaiting = rewardRaiting.Reward.PinReward().PathResult.GetResult<StaticResource>().Id;
            ResourceView rewardRaitingView = StateManager.Views.StaticResourcesView[nameRaiting];
            GameObject goRating = NGUITools.AddChild(GridReward.gameObject, Resource.gameObject);
            goRating.gameObject.transform.localPosition = new Vector3(firstPos,
                goRating.transform.localPosition.y,
                goRating.transform.localPosition.z);
            UiPvpAwardView rewardRaitingViewIcon = goRating.GetComponent<UiPvpAwardView>();
            int rewardRaitingAmount = rewardRaiting.Reward.GetAmount();
            // Tutorial battles show the amount stored for the tutorial player under the pvp key
            // instead of the reward's own amount.
            if (tutorialBattle)
            {
                rewardRaitingAmount = StateManager.Views.TutorialsView["0"].TutorialPlayer.GetInt("pvp");
            }
            // Each icon is 10 units narrower than a cell, which leaves a gap between neighbours.
            rewardRaitingViewIcon.Init(StateManager, rewardRaitingView.IconLarge, "+" + rewardRaitingAmount, gridCellWidth - 10);
            rewardRaitingViewIcon.AmountLabel.color = new Color32(60,120,60,255);

            foreach (KeyValuePair<string, int> pair in _rewardResources)
            {
                // Resources with zero or negative amounts are skipped and do not advance i, so the
                // cells that are shown stay adjacent.
                if (pair.Value > 0)
                {
                    yield return new WaitForSeconds(0.6f);
                    ResourceView resourceView = StateManager.Views.LimitedResourcesView[pair.Key];
                    GameObject go = NGUITools.AddChild(GridReward.gameObject, Resource.gameObject);
                    go.transform.localPosition = new Vector3(firstPos + (gridCellWidth*i),
                        go.transform.localPosition.y,
                        go.transform.localPosition.z);
                    UiPvpAwardView resourceViewIcon = go.GetComponent<UiPvpAwardView>();
                    // Rounds down to a multiple of DivisorAmount; for example, 137 with a divisor
                    // of 10 shows +130. DivisorAmount must not be zero.
                    int amount = pair.Value - (pair.Value%PvpBattle.DivisorAmount);
                    resourceViewIcon.Init(StateManager, resourceView.IconLarge, "+" + amount, gridCellWidth - 10);
                    resourceViewIcon.AmountLabel.color = new Color32(60,120,60,255);
                    i++;
                }
            }

            yield return new WaitForSeconds(1);
            // StarsAnimator needs at least AmountStars entries, and each revealed star also
            // becomes clickable.
            for (int j = 0; j < PvpBattle.AmountStars; j++)
            {
                StarsAnimator[j].SetTrigger("Show");
                UIEventListener.Get(StarsAnimator[j].gameObject).onClickCustom += OnStarClicked;
                yield return new WaitForSeconds(0.25f);
            }
        }

        public void OnStarClicked(GameObject go)
        {
            go.GetComponent<Animator>().SetTrigger("Pressed");
        }

        private void SendWinPvpStory()
        {
            // Runs at most once per dialog and never while a tutorial is active; the flag is set
            // even when the toggle is off, so the first continue click settles the choice.
            if (_isFbStoryPosted || StateManager.TutorialDirector.IsEnabled)
                return;
            
            _isFbStoryPosted = true;
            if (FbStoryToggle.value && _socialService.IsConnected())
            {
                SocialAttachment attachment = StateManager.Views.SocialAttachments["pvp_battle_complete_post"];
                StateManager.SocialPostManager.CreateUserStory(_playerSocialInfo, _playerSocialInfo, attachment);
            }
        }

        /// <summary>
        /// Works as a two-stage exit. In the overrun case, the first click posts the story,
        /// replaces the big continue button with the bottom row and fades the rating in, and the
        /// lock stays set until OnRatingShow. Once the rating is shown, a click turns off the
        /// battle screen's slide mode and then either advances the tutorial or leaves: three stars
        /// with a true CheckRateUs open the rate-us dialog and hide this one, and anything else
        /// opens the main screen.
        /// </summary>
        public void OnOkClicked(GameObject go)
        {
            if (_buttonLock)
                return;
            
            _buttonLock = true;
            if (!_isRatingShown)
            {
                SendWinPvpStory();

                ContinueBigButtonPlacer.SetActive(false);
                UserStoryPlacer.SetActive(false);
                BottomButtonsPlacer.SetActive(true);
                // _ratingView exists at this point, because _isRatingShown starts false only on
                // the path that created it.
                ShowRatingAnimation();
            }
            else
            {
                SendWinPvpStory();

                UiPvPScreenView battleScreenView = StateManager.Display.CurrentScreen as UiPvPScreenView;
                if (battleScreenView != null)
                {
                    battleScreenView.SetSlideMode(false);
                }

                if (StateManager.TutorialDirector.IsEnabled)
                {
                    StateManager.TutorialDirector.SkipCondition("pvp_battle_end_button_clicked");
                }
                else
                {
                    PlayBattleSound();

                    if (_pvpBattle.AmountStars == 3 && StateManager.Player.Settings.CheckRateUs())
                    {
                        StateManager.Display.ShowDialog("UIRateUsView",
                            new Dictionary<string, object>
                            {
                                {"condition", "main_screen"},
                                {"reward", _rewardResources},
                                {"newBuildingsTalk", true},
                            }, null);
                        Hide();
                    }
                    else
                    {
                        ShowMainScreen();
                    }
                }
            }
        }

        private void ShowMainScreen()
        {
            StateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                        {
                            {"reward", _rewardResources},
                            {"newBuildingsTalk", true},
                        });
        }

        /// <summary>
        /// Fades the reward block from 1 to 0 over 0.3 s and the rating view from 0 to 1 over 0.6
        /// s, reusing any existing TweenAlpha instead of adding another; OnRatingShow runs when the
        /// second fade finishes.
        /// </summary>
        private void ShowRatingAnimation()
        {
            TweenAlpha tweenRewards = RewardObjWidget.GetComponent<TweenAlpha>() ??
                                      RewardObjWidget.gameObject.AddComponent<TweenAlpha>();
            tweenRewards.duration = 0.3f;
            tweenRewards.from = 1;
            tweenRewards.to = 0;
            tweenRewards.ResetToBeginning();
            tweenRewards.PlayForward();

            TweenAlpha tween = _ratingView.Widget.GetComponent<TweenAlpha>() ??
                               _ratingView.Widget.gameObject.AddComponent<TweenAlpha>();
            tween.duration = 0.6f;
            tween.from = 0;
            tween.to = 1;
            tween.ResetToBeginning();
            // Unlike the reward fade, this tween follows the scaled game time.
            tween.ignoreTimeScale = false;
            tween.AddOnFinished(OnRatingShow, true);
            tween.PlayForward();
        }

        private void OnRatingShow()
        {
            // Ends the reveal: unlocks OnOkClicked so the next click leaves, starts the rating
            // view's own animation and shows the close button.
            _isRatingShown = true;
            _buttonLock = false;
            _ratingView.Animate();
            DialogBackground.CloseButtonPlacer.SetActive(true);
        }

        public void OnShareClicked(GameObject go)
        {
            // Works once: it greys out the button, makes sure the battle music is playing,
            // switches fullscreen to a window of the same size, then posts with the friend as the
            // target when a friend profile was loaded, or the player otherwise.
            if (_shareLock)
                return;
           
            _shareLock = true;
            _shareButton.ChangeState(ButtonColor.Inactive);
            
            PlayBattleSound();

            if(Screen.fullScreen == true)
                 Screen.SetResolution(Screen.width, Screen.height, false);
            
            StateManager.SocialPostManager.CreateWallPost(_playerSocialInfo, _friendSocialInfo ?? _playerSocialInfo, _socialAttachment);
        }


        private void OnPlayerSocialLoaded(SocialConnect socialConnect)
        {
            // A null result leaves the share data unset.
            if (socialConnect == null)
            {
                return;
            }
            _playerSocialInfo = socialConnect.Data[StateManager.SocialServices.SocialService.Type];
            _socialAttachment = StateManager.Views.SocialAttachments["pvp_battle_complete_post"];
            if (_isOverrun)
            {
                StateManager.AllUsers.Get(_friendRating.UserId, OnFriendSocialLoaded);
            }
        }

        private void OnFriendSocialLoaded(SocialConnect socialConnect)
        {
            // Replaces the default attachment with the overrun post, fills its text from the
            // friend's profile, and makes that profile the share target.
            _socialAttachment = StateManager.Views.SocialAttachments["pvp_battle_overrun_post"];
            _socialAttachment.SetTextParams(socialConnect.Data[StateManager.SocialServices.SocialService.Type]);
            _friendSocialInfo = socialConnect.Data[StateManager.SocialServices.SocialService.Type];
        }

        public override void OnCloseClicked(GameObject go)
        {
            // Closing takes the continue path; the close button is visible only once the rating is
            // shown, so this leaves the dialog.
            OnOkClicked(null);
        }

        protected override void OnDestroyed()
        {
            // Removes the callbacks registered in Init so that late profile loads and connection
            // or orientation changes do not reach a destroyed dialog; the friend callback exists
            // only if a friend rating was read.
            if (StateManager != null)
            {
                if (_friendRating != null)
                {
                    StateManager.AllUsers.RemoveCallback(_friendRating.UserId, OnFriendSocialLoaded);
                }
                StateManager.AllUsers.RemoveCallback(StateManager.Service.Uid, OnPlayerSocialLoaded);
                
                ISocialService socialService = _socialService;
                if (socialService != null)
                {
                    socialService.OnChangeConnectionStatus -= FacebookConnected;    
                }
            }
           
            ScreenInfo.OnOrientationChange -= OnResolutionChange;
            base.OnDestroyed();
        }
    }
}
