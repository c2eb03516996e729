/*
 * Runs the victory dialog shown after a won PvE match-3 battle. Init reads the battle context from
 * Param, builds the buttons, spawns a random celebration character and switches the music. Outside
 * three named tutorial battles it also builds horizontal and vertical friend top lists, and it can
 * build a rating view for a friend the player has just overtaken. OnShown starts the star
 * animation and the score count-up, and Update advances the count every frame. The first Continue
 * click may reveal the rating view instead of leaving; a later click goes to a new-building
 * dialog, a comic or the map screen, depending on tutorial state, first completion and version
 * flags. Callbacks registered during setup are removed in OnDestroyed.
 */
namespace Assets.game.Components
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Assets.framework.models.heroes;
    using Assets.framework.models.pve_maps;
    using Assets.framework.models.pve_maps.zones;
    using Assets.framework.models.pve_maps.zones.battles;
    using Assets.framework.models.ratings;
    using Assets.framework.models.social_connect;
    using Assets.game.Components.SocialAuth;
    using Assets.game.match3.model;
    using Assets.game.modelsView.pve_maps;
    using Assets.game.modelsView.pve_maps.zones;
    using Assets.game.modelsView.social;
    using Assets.game.stateManager;
    using Assets.game.stateManager.display;
    using Assets.game.views.Buttons;
    using Assets.game.views.Dialogs.ratings;
    using Assets.game.views.Dialogs.topList;
    using Assets.game.views.Field.AnimationViews;
    using UnityEngine;

    /// <summary>
    /// The public fields are scene placeholders and widgets, serialized by Unity, into which this
    /// controller instantiates buttons, top lists, the rating view and effects at runtime.
    /// </summary>
    public class UiPveVictoryController : UiDialogSocialController
    {
        public UILabel ScoreLabel;
        public GameObject ContinueBigButtonPlacer;
        public GameObject UserStoryPlacer;
        public GameObject ContinueButtonPlacer;
        public GameObject ShareButtonPlacer;
        public GameObject BottomButtonsPlacer;
        /// <summary>
        /// AnimateStars indexes this array up to index 2, so it needs at least three animators.
        /// </summary>
        public UnityEngine.Animator[] Stars;
        public GameObject ScoreObject;
        public GameObject CharacterPlacer;
        public GameObject TopListPlacerHorizontal;
        public GameObject TopListPlacerVertical;
        public GameObject UpRatingPlacer;
        public GameObject FireworksPlacer;
        public UIToggle FbStoryToggle;

        /// <summary>
        /// Kept for the dialog's lifetime and cleared in OnDestroyed.
        /// </summary>
        public Match3Map Map { get; private set; }

        private PveMap _pveMap;
        private Zone _zone;
        private PveBattle _pveBattle;

        /// <summary>
        /// _score is the value currently shown in ScoreLabel, and _points is what is still left to
        /// add to it; Update moves amounts from _points to _score.
        /// </summary>
        private int _score;
        /// <summary>
        /// Previous best score on this battle. Zero is read as a first completion throughout, for
        /// stories, comics, new buildings and PvP unlock flags.
        /// </summary>
        private int _oldScore;
        private int _points;
        /// <summary>
        /// Time accumulated since the last count-up step in Update.
        /// </summary>
        private float _time;
        private bool _isTutorial;
        private CrossFadeSource _soundScore;
        private List<FriendRating> _sortingFriends;

        private AnimationView _animationView;
        private bool _isCharacter;

        private UiTopListController _topControllerHorizontal;
        private UiTopListController _topControllerVertical;
        private PveTopListView _topView;

        /// <summary>
        /// Makes PlayBattleSound run once, whether the win jingle ends first or Continue is clicked
        /// first.
        /// </summary>
        private bool _isFadeUp;
        /// <summary>
        /// While false, the first Continue click reveals the rating view instead of leaving the
        /// dialog.
        /// </summary>
        private bool _isRatingShown;

        private bool _isOverrun;
        /// <summary>
        /// Set when the rating view is revealed; OnShareClicked checks it.
        /// </summary>
        private bool _isOverrunDialog;

        private BattleRatingView _ratingView;

        private UiButtonTextController _shareButton;

        private UiButtonTextController _inviteButton;

        private ISocialInfo _friendSocial;

        private string _overrunFriendName;
        private string _overrunFriendLastName;
        /// <summary>
        /// Continue lock. OnRatingShow clears it, and no other code does, so once a click takes a
        /// leaving path, later clicks are ignored.
        /// </summary>
        private bool _buttonLock;
        private bool _inviteButtonlock;
        private bool _shareLock;
        private bool _isOverrunNPC;
        private List<string> _openHeroes;
        private ISocialInfo _playerSocialInfo;
        private UiDialogController _dialogLoader;
        private bool _facebookConnected;
        private Timer _timerDialog;
        /// <summary>
        /// _isLogging is true while a bind-and-login is pending. _hideLoadedDialog and
        /// _isShowLoadedDialog let the loading dialog be hidden correctly whether the login result
        /// arrives before or after the dialog's OnShow event.
        /// </summary>
        private bool _isLogging;
        private bool _hideLoadedDialog;
        private bool _isShowLoadedDialog;
        /// <summary>
        /// The overtaken friend filled in by _topView.GetInfo. OnDestroyed uses it again to remove
        /// the pending user-load callback.
        /// </summary>
        private FriendRating friendRating;
        private bool _isFbStoryPosted;
        private ISocialService _socialService;

        protected override void Init()
        {
            base.Init();

            // These four entries are cast without a ContainsKey check, unlike the optional entries
            // below, so the caller must always supply them.
            Map = (Match3Map) Param["match3Map"];
            _pveMap = (PveMap) Param["pveMap"];
            _zone = (Zone) Param["zone"];
            _pveBattle = (PveBattle) Param["battle"];
            _isTutorial = Param.ContainsKey("isTutorial") && (bool) Param["isTutorial"];
            // A missing oldScore counts as zero, which means a first completion.
            _oldScore = !Param.ContainsKey("oldScore") ? 0 : (int) Param["oldScore"];

            // Collects heroes whose requirement passes now, that are not in the passed
            // available_heroes list and that are not bonus heroes. The result is sent to the map
            // screen as open_heroes.
            var availableHeroes = !Param.ContainsKey("available_heroes")
                ? new List<string>()
                : (List<string>) Param["available_heroes"];
            _openHeroes = new List<string>();

            foreach (var heroPair in StateManager.Player.Heroes)
            {
                var heroView = StateManager.Views.HeroesView[heroPair.Value.Id];
                if (heroPair.Value.Requirement.Check() && !availableHeroes.Contains(heroPair.Value.Id) &&
                    !heroView.IsBonusHero)
                {
                    _openHeroes.Add(heroPair.Value.Id);
                }
            }

            // The close button stays hidden until the rating step is settled. It is shown again
            // below when there is nothing to overtake, or in OnRatingShow. In the tutorial-battle
            // branch it is not re-enabled.
            DialogBackground.CloseButtonPlacer.SetActive(false);

            _socialService = StateManager.SocialServices.SocialService;

            // Also counts as connected in any build that is neither the editor nor a mobile
            // platform, so those builds show the invite button instead of the connect button.
            _facebookConnected = _socialService.IsConnected() || (!Application.isEditor && !Application.isMobilePlatform);

            InitButtons();

            ScoreLabel.enabled = false;
            ScoreLabel.text = "0";
            // Battles tut_0, tut_1 and tut_d in zone "0" get the generic victory title. Every
            // other battle uses its title as a localization key if one exists. Otherwise it shows
            // the localized "level" word followed by the raw title, for example a title "7" with
            // no key gives "<ui-level> 7".
            if (_zone.Id == "0")
            {
                if (_pveBattle.Id == "tut_0" || _pveBattle.Id == "tut_1" || _pveBattle.Id == "tut_d")
                {
                    HeadLabel.text = Localization.Get("ui-victory");
                }
                else
                {
                    HeadLabel.text = !Localization.Exists(Map.BattleView.Title)
                        ? string.Format("{0} {1}", Localization.Get("ui-level"), Map.BattleView.Title)
                        : Localization.Get(Map.BattleView.Title);
                }
            }
            else
            {
                HeadLabel.text = !Localization.Exists(Map.BattleView.Title)
                    ? string.Format("{0} {1}", Localization.Get("ui-level"), Map.BattleView.Title)
                    : Localization.Get(Map.BattleView.Title);
            }

            var characters = StateManager.Views.CharactersView.PveVictoryCharacters;
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Count-1 can be picked.
            if (characters.Count > 0)
            {
                _isCharacter = true;
                var character = StateManager.Display.AddChild(CharacterPlacer.gameObject,
                    characters[UnityEngine.Random.Range(0, characters.Count)]);

                var victoryChar = character.GetComponent<UiPveVictoryCharacter>();
                if (victoryChar != null)
                {
                    victoryChar.Init(StateManager);
                }
            }

            // Fireworks are created only together with a character, and OnShown plays them.
            if (_isCharacter)
            {
                _animationView = StateManager.Display
                    .AddChild(FireworksPlacer, "fx_Victory_Fireworks")
                    .GetComponent<AnimationView>();
            }

            // When the win jingle stops, FadeUp restarts the battle music. In the meantime the
            // current music fades out over 0.5 s.
            var soundWin = StateManager.SoundManager.PlayFxSound("sound_win");
            soundWin.onStopped += FadeUp;

            StateManager.SoundManager.SoundFadeOut(0.5f);

            // Merges friends' ratings for this map, zone and battle with the battle's scripted
            // character ratings. The third constructor argument true marks each character entry.
            var sortingFriends = new List<FriendRating>();

            if (StateManager.Ratings.FriendsPveRatings.ContainsKey(_pveMap.Id) &&
                StateManager.Ratings.FriendsPveRatings[_pveMap.Id].ContainsKey(_zone.Id) &&
                StateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id].ContainsKey(_pveBattle.Id))
            {
                sortingFriends.AddRange(StateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id][_pveBattle.Id]);
            }

            var characterRatings =
                StateManager.Views.PveMapsView[_pveMap.Id].Match3Zones[_zone.Id].BattlesView[_pveBattle.Id]
                    .CustomRatings;
            foreach (var item in characterRatings)
            {
                sortingFriends.Add(new FriendRating(item.Key, item.Value, true));
            }

            // The player's own entry is not counted. For example, a list holding the player and
            // one character gives count 1, so the rating step runs.
            bool isFindPlayer = sortingFriends.Exists(x => x.UserId == StateManager.Player.Id);
            int count = sortingFriends.Count - (isFindPlayer ? 1 : 0);
            bool isRating = count > 0;

            if (_pveBattle.Id != "tut_0" && _pveBattle.Id != "tut_1" && _pveBattle.Id != "tut_d")
            {
                InitRatings(TopListPlacerHorizontal, ref _topControllerHorizontal, TopListType.Horizontal);
                InitRatings(TopListPlacerVertical, ref _topControllerVertical, TopListType.Vertical);
                // Each InitRatings call replaces _topView, so from here on it wraps the vertical
                // list, and GetInfo below reads that one.
                UpdateTopListPosition();

                if (isRating)
                {
                    int currentRating;
                    int oldRating;
                    // When GetInfo returns a friend and currentRating is greater than oldRating,
                    // the overtaken-friend view is built here. It is faded in later by
                    // ShowRatingAnimation, and _isRatingShown stays false so that the first
                    // Continue click triggers it.
                    _topView.GetInfo(out currentRating, out oldRating, out friendRating);

                    if (friendRating != null && currentRating > oldRating)
                    {
                        var battleRatingView = StateManager.Display.AddChild(UpRatingPlacer, "BattleRatingView");
                        _ratingView = battleRatingView.GetComponent<BattleRatingView>();
                        _ratingView.Init(StateManager, new Dictionary<string, object>
                        {
                            { "is_pve", true },
                            { "player_ponits", _pveBattle.Score.ToString() },
                            { "player_position", oldRating },
                            { "friend_rating", friendRating }
                        });

                        // A real friend's social profile loads asynchronously into OnFriendLoaded.
                        // A scripted character has no profile and is only flagged with
                        // _isOverrunNPC.
                        if (!friendRating.IsCharacter)
                        {
                            StateManager.AllUsers.Get(friendRating.UserId, OnFriendLoaded);
                        }
                        else
                        {
                            _isOverrunNPC = true;
                        }
                    }
                    else
                    {
                        // Nothing was overtaken, so the close button appears now and Continue will
                        // leave directly.
                        DialogBackground.CloseButtonPlacer.SetActive(true);
                        _isRatingShown = true;
                    }
                }
                else
                {
                    DialogBackground.CloseButtonPlacer.SetActive(true);
                    _isRatingShown = true;
                }
            }
            else
            {
                _isRatingShown = true;
            }

            // The player's own social info is needed for stories and wall posts, and stays null
            // until this callback delivers it.
            StateManager.AllUsers.Get(StateManager.Service.Uid, OnPlayerSocialLoaded);

            ScreenInfo.OnOrientationChange += OnResolutionChange;
        }

        /// <summary>
        /// Handles orientation changes. This is the only place where the connection-status handler
        /// is attached, so it is active only after the first orientation change; OnDestroyed
        /// detaches it.
        /// </summary>
        private void OnResolutionChange()
        {
            UpdateTopListPosition();
            _socialService.OnChangeConnectionStatus += FacebookConnected;
        }

        private void UpdateTopListPosition()
        {
            // Shows only the top list that matches the orientation. It then shifts the dialog
            // widget up by 120 in portrait or left by 120 in landscape.
            TopListPlacerHorizontal.SetActive(ScreenInfo.IsHorizontal);
            TopListPlacerVertical.SetActive(!ScreenInfo.IsHorizontal);
            Widget.transform.localPosition = !ScreenInfo.IsHorizontal
                ? new Vector3(0, 120)
                : new Vector3(-120, 0);
        }

        /// <summary>
        /// Instantiates one top-list prefab and wraps it in a PveTopListView, which overwrites
        /// _topView. It then adds the list's invite and connect buttons. The button prefab name is
        /// built from the placer, as "button_" + size + "_" + type.
        /// </summary>
        private void InitRatings(GameObject topListPlacer, ref UiTopListController topListController,
            TopListType type)
        {
            var victorysTopList = StateManager.Display.AddChild(topListPlacer,
                type == TopListType.Horizontal ? "top_list" : "top_list_vertical", true, false);
            topListController = victorysTopList.GetComponent<UiTopListController>();
            _topView = new PveTopListView(StateManager, topListController, new Dictionary<string, object>
            {
                { "zone", _zone },
                { "battle", _pveBattle },
                { "pve_map", _pveMap },
                { "old_rating", _oldScore },
                { "top_list_type", type }
            });

            var buttonPlacer = topListController.InviteButtonPlacer.GetComponent<ButtonPlacer>();
            var button = StateManager.Display
                .AddChild(topListController.InviteButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" +
                                                                buttonPlacer.ButtonType
                    , true, false)
                .GetComponent<UiButtonTextController>();
            button.Init(StateManager, buttonPlacer);
            button.TextLabel.text = Localization.Get("ui-invite_friends");
            UIEventListener.Get(button.gameObject).onClickCustom += SendAll;

            buttonPlacer = topListController.ConnectButtonPlacerPvp.GetComponent<ButtonPlacer>();
            var connectButton = StateManager.Display
                .AddChild(topListController.ConnectButtonPlacerPvp, "button_" + buttonPlacer.ButtonSize + "_" +
                                                                    buttonPlacer.ButtonType
                    , true, false)
                .GetComponent<UiButtonIconTextController>();
            connectButton.Init(StateManager, buttonPlacer);
            // The localized connect title is a format string that receives the social service's
            // display name.
            connectButton.MiddleTextLabel.text =
                string.Format(Localization.Get("ui-connect-title"), _socialService.DisplayName);

            FillConnectToFbButton(connectButton);


            UIEventListener.Get(connectButton.gameObject).onClickCustom += ConnectToFacebook;

            // Exactly one of the two buttons is visible, chosen by the connection state read
            // during Init.
            topListController.InviteButtonPlacer.SetActive(_facebookConnected);
            topListController.ConnectButtonPlacerPvp.SetActive(!topListController.InviteButtonPlacer.activeSelf);
        }

        /// <summary>
        /// Creates two Continue buttons that share OnContinueClicked. The big one is visible first,
        /// and the small one sits in the bottom row that appears once the rating view is revealed.
        /// The share button is created only when the config enables it.
        /// </summary>
        private void InitButtons()
        {
            var buttonPlacer = ContinueBigButtonPlacer.GetComponent<ButtonPlacer>();
            var buttonTaskScreen = StateManager.Display
                .AddChild(buttonPlacer.gameObject, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType
                    , true, false);

            var buttonControllerTaskScreen = buttonTaskScreen.GetComponent<UiButtonTextController>();
            buttonControllerTaskScreen.Init(StateManager, buttonPlacer);
            buttonControllerTaskScreen.TextLabel.text = Localization.Get("ui-continue");
            UIEventListener.Get(buttonTaskScreen).onClickCustom += OnContinueClicked;

            buttonPlacer = ContinueButtonPlacer.GetComponent<ButtonPlacer>();
            buttonTaskScreen = StateManager.Display
                .AddChild(buttonPlacer.gameObject, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType
                    , true, false);

            buttonControllerTaskScreen = buttonTaskScreen.GetComponent<UiButtonTextController>();
            buttonControllerTaskScreen.Init(StateManager, buttonPlacer);
            buttonControllerTaskScreen.TextLabel.text = Localization.Get("ui-continue");
            UIEventListener.Get(buttonTaskScreen).onClickCustom += OnContinueClicked;

            if (StateManager.Config.ShareButtonEnabled)
            {
                buttonPlacer = ShareButtonPlacer.GetComponent<ButtonPlacer>();
                var shareScreen = StateManager.Display
                    .AddChild(ShareButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType,
                        true, false);

                _shareButton = shareScreen.GetComponent<UiButtonTextController>();
                _shareButton.Init(StateManager, buttonPlacer);
                _shareButton.TextLabel.text = Localization.Get("ui-share");
                UIEventListener.Get(shareScreen).onClickCustom += OnShareClicked;
            }

            BottomButtonsPlacer.SetActive(false);
            ContinueBigButtonPlacer.SetActive(true);
            UserStoryPlacer.SetActive(true);

            // With a tutorial running or sharing disabled, the share button is hidden, the small
            // Continue button is centred on x, and the story toggle is hidden.
            if (StateManager.TutorialDirector.IsEnabled || !StateManager.Config.ShareButtonEnabled)
            {
                ShareButtonPlacer.SetActive(false);
                ContinueButtonPlacer.transform.localPosition = new Vector3(0, ContinueButtonPlacer.transform.localPosition.y,
                    ContinueButtonPlacer.gameObject.transform.localPosition.z);
                UserStoryPlacer.SetActive(false);
            }

            // Since && binds tighter than ||, this reads as the first completion of battle "0" in
            // zone "0", or the first completion of the zone's last battle. Either case pre-checks
            // the story toggle.
            if ((_oldScore == 0 && _zone.Id == "0" && _pveBattle.Id == "0") ||
                _pveBattle.Id == GetLastBattleOnZone(_zone.Id) && _oldScore == 0)
            {
                StateManager.SocialPostManager.FbStoryManager.IsChecked = true;
            }

            // Replays never offer the story toggle.
            if (_oldScore != 0)
            {
                UserStoryPlacer.SetActive(false);
            }

            // The toggle starts from the shared IsChecked flag and writes every change back to it.
            // SendLevelPassedStory reads that flag.
            if (_facebookConnected && _socialService.IsCanUserStory())
            {
                FbStoryToggle.value = StateManager.SocialPostManager.FbStoryManager.IsChecked;
                EventDelegate.Add(FbStoryToggle.onChange, () =>
                {
                    StateManager.SocialPostManager.FbStoryManager.IsChecked = FbStoryToggle.value;
                });
            }
            else
            {
                UserStoryPlacer.SetActive(false);
            }
        }

        /// <summary>
        /// Shows a loading dialog and starts bind-and-login. LoggedSocial ends the pending state,
        /// and OnBindFacebookComplete hides the loader and updates the buttons.
        /// </summary>
        private void ConnectToFacebook(GameObject obj)
        {
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
            _dialogLoader.OnShow += LoadingProgressShow;
            _isLogging = true;
            _socialService.BindAndLogin(true, LoggedSocial, OnBindFacebookComplete);
        }

        private void LoadingProgressShow()
        {
            // If the bind already finished before this dialog reported it was shown,
            // _hideLoadedDialog is true and the loader is hidden at once. Otherwise the dialog is
            // recorded as visible, so a later completion hides it directly.
            _isShowLoadedDialog = !_hideLoadedDialog;
            if (_hideLoadedDialog && _dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
        }

        /// <summary>
        /// Ends the pending-login state and cancels the resume timer, so OnDisableProgressDialog
        /// does not fire afterwards.
        /// </summary>
        private void LoggedSocial(bool b)
        {
            _isLogging = false;
            if (_timerDialog != null)
            {
                _timerDialog.Dispose();
            }
        }

        /// <summary>
        /// When the app resumes with a login still pending, a 2 s timer is started. If no login
        /// callback cancels it, OnDisableProgressDialog closes the loader.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (!paused && _isLogging)
            {
                _timerDialog = Timer.Create(2f, OnDisableProgressDialog);
            }
        }

        private void OnDisableProgressDialog()
        {
            _isLogging = false;
            // Follows the same handshake as LoadingProgressShow. If the loader has not reported
            // shown yet, it is marked to hide itself once it does.
            _hideLoadedDialog = !_isShowLoadedDialog;
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
        }

        /// <summary>
        /// Whatever the result, both lists end up showing the invite button and hiding the connect
        /// button. On success, FacebookConnected(true) sets the same state first.
        /// </summary>
        private void OnBindFacebookComplete(bool obj)
        {
            _hideLoadedDialog = !_isShowLoadedDialog;
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
            if (obj)
            {
                FacebookConnected(obj);
            }

            _topControllerVertical.ConnectButtonPlacerPvp.SetActive(false);
            _topControllerVertical.InviteButtonPlacer.SetActive(true);
            _topControllerHorizontal.ConnectButtonPlacerPvp.SetActive(false);
            _topControllerHorizontal.InviteButtonPlacer.SetActive(true);
        }

        /// <summary>
        /// Keeps each list's connect button and invite button mutually exclusive, based on the
        /// reported connection status.
        /// </summary>
        private void FacebookConnected(bool isConnected)
        {
            _topControllerVertical.ConnectButtonPlacerPvp.SetActive(!isConnected);
            _topControllerVertical.InviteButtonPlacer.SetActive(isConnected);
            _topControllerHorizontal.ConnectButtonPlacerPvp.SetActive(!isConnected);
            _topControllerHorizontal.InviteButtonPlacer.SetActive(isConnected);
        }

        public void SendAll(GameObject go)
        {
            _socialService.ShowInviteBox();
        }

        /// <summary>
        /// A null result leaves _isOverrun false. Otherwise it stores the friend's entry for the
        /// current service type and the friend's name.
        /// </summary>
        private void OnFriendLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }
            _isOverrun = true;

            _friendSocial = socialConnect.Data[StateManager.SocialServices.SocialService.Type];
            _overrunFriendName = socialConnect.SocialInfo.Name;
        }

        /// <summary>
        /// Fades the score and the character out over 0.3 s and fades the rating view in over 0.6
        /// s. Each TweenAlpha is reused if present, or added otherwise, and rewound before playing.
        /// The rating fade follows Time.timeScale and calls OnRatingShow once when it finishes.
        /// </summary>
        private void ShowRatingAnimation()
        {
            var ratingTween = ScoreObject.GetComponent<TweenAlpha>() ??
                              ScoreObject.gameObject.AddComponent<TweenAlpha>();
            ratingTween.duration = 0.3f;
            ratingTween.from = 1;
            ratingTween.to = 0;
            ratingTween.ResetToBeginning();
            ratingTween.PlayForward();

            ratingTween = CharacterPlacer.GetComponent<TweenAlpha>() ??
                          CharacterPlacer.gameObject.AddComponent<TweenAlpha>();
            ratingTween.duration = 0.3f;
            ratingTween.from = 1;
            ratingTween.to = 0;
            ratingTween.ResetToBeginning();
            ratingTween.PlayForward();

            ratingTween = _ratingView.Widget.GetComponent<TweenAlpha>() ??
                          _ratingView.Widget.gameObject.AddComponent<TweenAlpha>();
            ratingTween.duration = 0.6f;
            ratingTween.from = 0;
            ratingTween.to = 1;

            ratingTween.ResetToBeginning();
            ratingTween.ignoreTimeScale = false;
            ratingTween.AddOnFinished(OnRatingShow, true);
            ratingTween.PlayForward();
        }

        /// <summary>
        /// Runs at the end of the rating fade-in. It unlocks Continue, which was locked by the
        /// click that started the fade, and marks the rating as shown so the next click leaves. It
        /// then starts the rating view's own animation and reveals the close button.
        /// </summary>
        private void OnRatingShow()
        {
            _buttonLock = false;
            _isRatingShown = true;
            _ratingView.Animate();
            DialogBackground.CloseButtonPlacer.SetActive(true);
        }

        /// <summary>
        /// Unsubscribes itself first, so each sound source triggers it at most once.
        /// </summary>
        private void FadeUp(CrossFadeSource obj)
        {
            obj.onStopped -= FadeUp;
            PlayBattleSound();
        }

        /// <summary>
        /// Shows "0" after 0.5 s. Another 0.2 s later it loads Map.Score into _points, which makes
        /// Update start counting, and starts the looping score sound that Update later stops.
        /// </summary>
        private IEnumerator InitScore()
        {
            yield return new WaitForSeconds(0.5f);

            ScoreLabel.text = "0";
            ScoreLabel.enabled = true;

            yield return new WaitForSeconds(0.2f);

            _points = Map.Score;
            _soundScore = StateManager.SoundManager.PlayFxSound("score", ChannelType.Center, LoopType.Simple);
        }

        /// <summary>
        /// Shows earned stars one by one, 0.3 s apart, and makes each of them clickable. After
        /// that, the remaining slots up to three are set Inactive. For example, 2 earned stars show
        /// indices 0 and 1, then index 2 goes inactive.
        /// </summary>
        private IEnumerator AnimateStars()
        {
            int count = Map.GetStarsCount();
            for (int i = 0; i < count; i++)
            {
                Stars[i].SetTrigger("Show");
                UIEventListener.Get(Stars[i].gameObject).onClickCustom += OnStarClicked;
                yield return new WaitForSeconds(0.3f);
            }

            for (int i = count; i < 3; i++)
            {
                Stars[i].SetBool("Inactive", true);
            }
        }

        public void OnStarClicked(GameObject go)
        {
            var animator = go.GetComponent<Animator>();
            animator.Play("Pressed");
        }

        /// <summary>
        /// Always looks in the player's PveMap "0" and returns the id of the last entry in that
        /// zone's sorted battles.
        /// </summary>
        private string GetLastBattleOnZone(string zoneId)
        {
            var battles = StateManager.Player.PveMaps["0"].Zones[zoneId].SortingBattles();
            var lastBattleId = battles[battles.Count - 1].Id;

            return lastBattleId;
        }

        /// <summary>
        /// The close button behaves exactly like Continue, including its lock.
        /// </summary>
        public override void OnCloseClicked(GameObject go)
        {
            OnContinueClicked(go);
        }

        /// <summary>
        /// Restarts the looping battle music with a 0.5 s fade-in, at most once per dialog.
        /// </summary>
        private void PlayBattleSound()
        {
            if (_isFadeUp)
            {
                return;
            }
            _isFadeUp = true;
            StateManager.SoundManager.PlaySound("battle", LoopType.CrossFade, -1f);
            StateManager.SoundManager.SoundFadeIn(0.5f);
        }

        public void OnContinueClicked(GameObject go)
        {
            if (_buttonLock)
            {
                return;
            }
            _buttonLock = true;
            // The first click while a rating is pending switches to the bottom button row, clears
            // the social post manager's temporary data, sends the level story and fades in the
            // rating view. _buttonLock stays set until OnRatingShow.
            if (!_isRatingShown)
            {
                _isOverrunDialog = true;
                StateManager.SocialPostManager.ClearTempData();
                UserStoryPlacer.SetActive(false);
                ContinueBigButtonPlacer.SetActive(false);
                BottomButtonsPlacer.SetActive(true);
                SendLevelPassedStory();
                ShowRatingAnimation();

                return;
            }

            SendLevelPassedStory();
            PlayBattleSound();

            // In a tutorial, the new-building dialog is queued only on a first completion whose
            // first battle item requirement passes. Otherwise the tutorial director's
            // victory_button_clicked condition is skipped. Either way the dialog hides.
            if (StateManager.TutorialDirector.IsEnabled)
            {
                if (Map.BattleView.Items.Length > 0 && Map.BattleView.Items[0].Requirement.Check() && _oldScore == 0)
                {
                    // OnDestroyedDialog fires after this dialog is gone, so the next dialog opens
                    // only once this one is torn down.
                    OnDestroyedDialog += ShowNewBuildingDialog;
                }
                else
                {
                    StateManager.TutorialDirector.SkipCondition("victory_button_clicked");
                }

                Hide();
            }
            else
            {
                // Outside tutorials, the next step is chosen in order. First comes the
                // new-building dialog, on a first win with a positive score and a passing item
                // requirement, provided the player is not in pvp_start_c or has completed tutorial
                // "2". Next comes the zone's comic, on the first completion of the zone's last
                // battle when a comic name is set. Otherwise the map screen is shown.
                var comix = StateManager.Views.PveMapsView["0"].Match3Zones[_zone.Id].Comix;
                var isPlayingPvP = StateManager.Player.Versions.Check("pvp_start_c");
                if (_oldScore == 0 && _pveBattle.Score > 0 && Map.BattleView.Items.Length > 0 &&
                    Map.BattleView.Items[0].Requirement.Check() &&
                    (!isPlayingPvP || StateManager.Player.Tutorials["2"].IsCompleted()))
                {
                    OnDestroyedDialog +=
                        ShowNewBuildingDialog;

                    Hide();
                }
                else
                {
                    if (_pveBattle.Id == GetLastBattleOnZone(_zone.Id) && _oldScore == 0 &&
                        !string.IsNullOrEmpty(comix))
                    {
                        StartCoroutine(ShowComix(comix));
                    }
                    else
                    {
                        var param = new Dictionary<string, object>
                        {
                            { "passedBattle", _pveBattle },
                            { "passedBattleZone", _zone },
                            { "prevBattleScore", _oldScore },
                            { "isVictory", true },
                            { "open_heroes", _openHeroes }
                        };


                        // Each version group unlocks PvP at a different point: pvp_start_a at zone
                        // "0" battle "5", and pvp_start_c at zone "2" battle "3", in both cases on
                        // a first completion only.
                        if (StateManager.Player.Versions.Check("pvp_start_a")
                            && _zone.Id == "0" && _oldScore == 0 && _pveBattle.Id == "5")
                        {
                            param["pvpUnlocked"] = true;
                        }
                        if (StateManager.Player.Versions.Check("pvp_start_c")
                            && _zone.Id == "2" && _oldScore == 0 && _pveBattle.Id == "3")
                        {
                            param["pvpUnlockedVerC"] = true;
                        }

                        StateManager.Display.ShowScreen("UIMapScreenView", param);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the level-passed story only with no tutorial running, the toggle checked, the
        /// service connected and a first completion. _isFbStoryPosted limits this to one post per
        /// dialog, even though both Continue paths call it.
        /// </summary>
        private void SendLevelPassedStory()
        {
            if (StateManager.TutorialDirector.IsEnabled || !StateManager.SocialPostManager.FbStoryManager.IsChecked ||
                !_socialService.IsConnected() || _oldScore != 0)
            {
                return;
            }
            if (_isFbStoryPosted)
            {
                return;
            }
            _isFbStoryPosted = true;

            var pveMap = StateManager.Views.PveMapsView["0"];
            var zone = pveMap.Match3Zones[_zone.Id];
            var socialAttachment = StateManager.Views.SocialAttachments[zone.SocialAttachment];
            // The zone's social attachment takes the battle title as its text parameter, and the
            // story goes from the player to the player.
            socialAttachment.SetTextParams(Map.BattleView.Title);
            StateManager.SocialPostManager.CreateUserStory(_playerSocialInfo, _playerSocialInfo, socialAttachment);
        }

        /// <summary>
        /// Passes the battle context on to the new-building dialog, which opens after this dialog
        /// is destroyed.
        /// </summary>
        private void ShowNewBuildingDialog()
        {
            StateManager.Display.ShowDialog("UiNewBuildingUnlocked", new Dictionary<string, object>
            {
                { "battle", _pveBattle },
                { "battleView", Map.BattleView },
                { "zone", _zone },
                { "oldScore", _oldScore },
                { "pveMap", _pveMap }
            });
        }

        /// <summary>
        /// Works once per dialog and then greys out the button. In fullscreen it first switches to
        /// windowed mode at the current size before posting.
        /// </summary>
        public void OnShareClicked(GameObject go)
        {
            if (_shareLock)
            {
                return;
            }
            _shareLock = true;

            _shareButton.ChangeState(ButtonColor.Inactive);

            if (Screen.fullScreen)
            {
                Screen.SetResolution(Screen.width, Screen.height, false);
            }

            if (_isOverrunDialog && !_isOverrunNPC && !string.IsNullOrEmpty(string.Empty))
            {
                var socialAttachment = StateManager.Views.SocialAttachments["battle_points_overrun_post"];
                socialAttachment.SetTextParams(_friendSocial.Uid);
                StateManager.SocialPostManager.CreateWallPost(_playerSocialInfo, _friendSocial, socialAttachment);
            }
            else
            {
                // Posts the zone's attachment, filled with the battle title, from the player to
                // the player's own wall.
                var pveMap = StateManager.Views.PveMapsView["0"];
                var zone = pveMap.Match3Zones[_zone.Id];
                var socialAttachment = StateManager.Views.SocialAttachments[zone.SocialAttachment];
                socialAttachment.SetTextParams(Map.BattleView.Title);
                StateManager.SocialPostManager.CreateWallPost(_playerSocialInfo, _playerSocialInfo, socialAttachment);
            }
        }


        /// <summary>
        /// A null result leaves _playerSocialInfo unset. Otherwise it keeps the entry for the
        /// current service type, which both the story and the wall post use.
        /// </summary>
        private void OnPlayerSocialLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }
            _playerSocialInfo = socialConnect.Data[StateManager.SocialServices.SocialService.Type];
        }

        private IEnumerator ShowComix(string comixName)
        {
            // Waits until fadeAmount passes 0.1, adding 0.002 per frame, which is about 50 frames.
            float fadeAmount = 0;
            float fadeTime = 0.1f;
            float delta = 0.002f;

            while (fadeAmount <= fadeTime)
            {
                fadeAmount += delta;
                yield return new WaitForEndOfFrame();
            }

            var parametrs = new Dictionary<string, object>();
            var viewDescription = StateManager.Views.ContentsView[comixName];
            List<string> resources = viewDescription.Resources;
            parametrs["resources"] = resources;


            // Opens the tutorial screen with the comic's resources. When that screen is ready, its
            // callback shows the comic with the map screen as its next screen. Hide runs right
            // after the ShowScreen call, not after the callback.
            StateManager.Display.ShowScreen("UITutorialScreenView", parametrs, () =>
            {
                StateManager.Display.ShowComix(comixName,
                    new Dictionary<string, object>
                    {
                        {"nextScreen", "UIMapScreenView"},
                        {"pveMap", _pveMap},
                        {"zone", _zone},
                        {"battle", _pveBattle},
                        {"prevBattleScore", _oldScore},
                        {"isVignette", true}
                    });
            });

            Hide();
        }

        protected override void OnShown()
        {
            base.OnShown();

            // The star and score coroutines run in parallel, and the fireworks play only when a
            // character was spawned in Init.
            StartCoroutine(AnimateStars());

            if (_isCharacter)
            {
                _animationView.Play();
                StateManager.SoundManager.PlayFxSound("fireworks", ChannelType.Center, LoopType.None);
            }

            StartCoroutine(InitScore());
        }

        /// <summary>
        /// Runs at most one count-up step per frame and at least 0.01 s apart. Each step adds a
        /// tenth of the remainder, or the last digit once the remainder is below 10. For example,
        /// 250 adds 25, leaving 225, then 22, leaving 203, and a remainder of 9 adds all 9 at once.
        /// </summary>
        private void Update()
        {
            _time += Time.deltaTime;
            if (_points > 0 && _time >= 0.01f)
            {
                _time = 0;

                int points = _points / 10;
                points = points != 0 ? points : _points % 10;

                _points -= points;
                _score += points;

                ScoreLabel.text = _score.ToString();
            }
            else if (_soundScore != null)
            {
                _soundScore.Stop();
                _soundScore = null;
            }
        }

        /// <summary>
        /// Detaches the orientation and connection handlers and removes the pending user-load
        /// callbacks, so they cannot reach a destroyed dialog. It also stops the star, score and
        /// comic coroutines and drops the map reference.
        /// </summary>
        protected override void OnDestroyed()
        {
            if (ScreenInfo.OnOrientationChange != null)
            {
                ScreenInfo.OnOrientationChange -= OnResolutionChange;
            }

            if (StateManager != null)
            {
                if (friendRating != null)
                {
                    StateManager.AllUsers.RemoveCallback(friendRating.UserId, OnFriendLoaded);
                }
                StateManager.AllUsers.RemoveCallback(StateManager.Service.Uid, OnPlayerSocialLoaded);

                _socialService.OnChangeConnectionStatus -= FacebookConnected;
            }

            base.OnDestroyed();
            StopAllCoroutines();
            Map = null;
        }
    }
}
