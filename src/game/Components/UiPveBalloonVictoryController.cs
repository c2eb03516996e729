/*
 * Runs the victory dialog shown after a PvE balloon battle. Init hides the close button, adds the
 * chest character, the fireworks effect, the continue button and one reward row per visible
 * reward, and fetches the player's social profile. It then starts the win jingle and fades the
 * music out. OnShown starts the fireworks, and when the jingle stops the battle music comes back.
 * Continue, or close, which is routed to it, can post a social story and then returns to the main
 * screen.
 */
using UnityEngine;
using assets.framework.core.events;
using assets.framework.core.factories;
using Assets.framework.models.friendsEnergy;
using Assets.framework.models.pve_maps;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.framework.models.quests;
using Assets.framework.models.resources;
using assets.framework.models.rewards.results;
using Assets.game.Components.SocialAuth;
using Assets.game.match3.model;
using Assets.game.modelsView.content;
using Assets.game.modelsView.social;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views;
using Assets.game.views.Buttons;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.ResourcesView;
using Assets.game.views.rewards.results;
using Assets.game.views.Widgets;

namespace Assets.game.Components
{
    public class UiPveBalloonVictoryController : UiDialogSocialController
    {
        public UILabel ScoreLabel;
        public GameObject ContinueButtonPlacerBig;
        public GameObject ScoreObject;
        public GameObject CharacterPlacer;
        public GameObject FireworksPlacer;
        public UITable RewardsTable;
        public UIToggle FbStoryToggle;

        public Match3Map Map { get; private set; }

        private AnimationView _animationView;
        private bool _isFadeUp;
        private bool _isRatingShown;
        /// <summary>
        /// Set on the first continue or close click and never cleared, so every later click does
        /// nothing.
        /// </summary>
        private bool _buttonLock = false;

        private ISocialInfo _playerSocialInfo;

        protected override void Init()
        {
            base.Init();

            // The close button is hidden, but OnCloseClicked still leads to the same continue path
            // if it is called.
            DialogBackground.CloseButtonPlacer.SetActive(false);
            ScoreLabel.enabled = false;
            // The score text is built with a fixed 0 and the label is disabled, so no score is
            // shown.
            ScoreLabel.text = string.Format("{0}: {1}", Localization.Get("ui-score", string.Empty), 0);
            HeadLabel.text = Localization.Get("ui-victory", string.Empty);

            //init character div
            GameObject characterPlacer = StateManager.Display.AddChild(CharacterPlacer.gameObject, "UIPVEVictory_Chest", false, false);
            var victoryCharacter = characterPlacer.GetComponent<UiPveVictoryCharacter>();
            if (victoryCharacter != null)
                victoryCharacter.Init(StateManager);

            //init fireworks div
            GameObject fireworkPlacerGo = StateManager.Display.AddChild(FireworksPlacer, "fx_Victory_Fireworks", false, false);
            // Kept so that OnShown can play it; OnShown therefore depends on Init having run
            // first.
            _animationView = fireworkPlacerGo.GetComponent<AnimationView>();

            var continueButtonPlacer = ContinueButtonPlacerBig.GetComponent<ButtonPlacer>();
            var continueButton = StateManager.Display.AddChild(continueButtonPlacer.gameObject, "button_" + continueButtonPlacer.ButtonSize + "_" + continueButtonPlacer.ButtonType, true, false);
            var continueButtonController = continueButton.GetComponent<UiButtonTextController>();
            continueButtonController.Init(StateManager, continueButtonPlacer);
            continueButtonController.TextLabel.text = Localization.Get("ui-continue", string.Empty);
            UIEventListener.Get(continueButton).onClickCustom += OnContinueClicked;

            //Sounds
            CrossFadeSource battleTheme = StateManager.SoundManager.PlayFxSound("sound_win", ChannelType.Center, LoopType.None, -1, 1);
            // When the one-shot win jingle stops, FadeUp brings back the battle music that
            // SoundFadeOut lowers below.
            battleTheme.onStopped += FadeUp;
            StateManager.SoundManager.SoundFadeOut(0.5f);


            // The dialog must be opened with a "battleParam" entry of type CompleteBattleParams;
            // the balloon reward result comes from it.
            CompleteBattleParams battleParams = GetParam<CompleteBattleParams>("battleParam");

            // The factory picks the concrete RewardResultView from the result's Type and wraps the
            // balloon reward.
            RewardResultView rewardsFrames = (RewardResultView)FactoryManager.Instance.Build<StateManager, IRewardResult>(typeof(RewardResultView), battleParams.BalloonRewardResult.Type, StateManager, battleParams.BalloonRewardResult);
            foreach (var rewardResult in rewardsFrames.RewardResults)
            {
                if(rewardResult.Hidden)
                    continue;

                // Each visible result gets its own "common_resource_view" row under the table.
                GameObject rewardO = StateManager.Display.AddChild(RewardsTable.gameObject, "common_resource_view", false, false);
                var comp = rewardO.GetComponent<CommonResourceRewardResultView>();
                comp.Init(StateManager, rewardResult);
            }
            // Called after all rows are added so the table lays them out together.
            RewardsTable.Reposition();

            // The current user's profile for the active social service; SendChestOpenedStory uses
            // it as both author and target of the story.
            _playerSocialInfo = StateManager.AllUsers.Get(StateManager.Service.Uid).Data[StateManager.SocialServices.SocialService.Type];

            _isRatingShown = true;
        }

        private void FadeUp(CrossFadeSource obj)
        {
            // Unsubscribes first so that the source cannot trigger PlayBattleSound again.
            obj.onStopped -= FadeUp;
            PlayBattleSound();
        }

        public override void OnCloseClicked(GameObject go)
        {
            OnContinueClicked(go);
        }

        private void PlayBattleSound()
        {
            // Both the jingle ending and the continue click call this; _isFadeUp lets only the
            // first one restart the music. For example, if continue is clicked before the jingle
            // ends, the later onStopped does nothing.
            if (_isFadeUp)
            {
                return;
            }
            _isFadeUp = true;
            StateManager.SoundManager.PlaySound("battle", LoopType.CrossFade);
            StateManager.SoundManager.SoundFadeIn(0.5f);
        }

        private void SendChestOpenedStory()
        {
            // The story is posted only when the player left the toggle on and the tutorial is not
            // running.
            if (FbStoryToggle.value && !StateManager.TutorialDirector.IsEnabled)
            {
                SocialAttachment attach = StateManager.Views.SocialAttachments["find_chest_post"];
                StateManager.SocialPostManager.CreateUserStory(_playerSocialInfo, _playerSocialInfo, attach);
            }
        }

        public void OnContinueClicked(GameObject go)
        {
            // Debounce: SendChestOpenedStory and the screen change run once per dialog.
            if (_buttonLock)
                return;
            _buttonLock = true;

            SendChestOpenedStory();

            if (!_isRatingShown)
                return;

            PlayBattleSound();
            StateManager.Display.ShowScreen("UIMainScreenView");
        }

        protected override void OnShown()
        {
            base.OnShown();
            // Fireworks animation and sound start only once the dialog is actually shown, not
            // during Init.
            _animationView.Play();
            StateManager.SoundManager.PlayFxSound("fireworks", ChannelType.Center, LoopType.None, -1, 1);
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            // Coroutines are stopped and Map is released when the dialog is destroyed.
            StopAllCoroutines();
            Map = null;
        }
    }
}
