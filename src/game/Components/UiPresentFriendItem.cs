/*
 * Displays one row of the presents dialog: the sender's avatar and name, a reward icon with its
 * amount, and one button that claims the present or, for reply rows, claims it and sends the
 * linked reply present back. Init must run before anything else, because it sets the state every
 * other member reads. It builds the avatar, reward view, heart sprite and button, then loads the
 * sender profile asynchronously, except for id "-1". A click raises OnAnimationStart and plays an
 * animation, and DestroyItem raises OnDestroyed before destroying the GameObject.
 */
using System;
using Assets.game.Components.SocialAuth;
using Assets.game.models;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.rewards;
using Assets.game.views.Widgets;
using assets.framework.core.factories;
using Assets.framework.models.friendsEnergy;
using Assets.framework.models.presents;
using assets.framework.models.rewards;
using Assets.framework.models.social_connect;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.game.Components
{
    public class UiPresentFriendItem : MonoBehaviour
    {
        public Action<UiPresentFriendItem> OnAnimationStart;
        public UILabel NameLabel;
        public UILabel DescriptionLabel;
        public GameObject AvatarPlace;
        public int AvatarSize;
        public GameObject GetPresentButtonPlacer;
        public GameObject SendPresnetButtonPlacer;
        public GameObject HeartObject;
        public UISprite HeartSprite;
        public UILabel HeartLabel;
        public GameObject ParticleOpenPresent;

        public Action<GameObject> OnDestroyed;

        private StateManager _stateManager;
        private UiAvatarView _avatarView;
        private string _friendId;
        private Present _present;
        private Present _presentTemplate;
        private RewardView _rewardsView;
        private UiButtonTextController _buttonController;
        private bool _isSend;

        public void Init(StateManager stateManager, string friendId, Present present, bool isEven = false, bool isSend = false)
        {
            _stateManager = stateManager;
            _present = present;
            // For reply rows, the present named by ReplyId supplies the shown reward; otherwise
            // the present itself does.
            _presentTemplate = isSend ? _stateManager.Player.Presents[present.ReplyId] : present;
            _friendId = friendId;
            _isSend = isSend;
            DescriptionLabel.text = !_isSend ? Localization.Get("ui-get_user_present_description_m") : Localization.Get("ui-friend_ask_for_help");
            GameObject avatarView = _stateManager.Display.AddChild(AvatarPlace, "ui_avatar_view");
            _avatarView = avatarView.GetComponent<UiAvatarView>();
            _avatarView.Init(stateManager, AvatarSize, AvatarSize, false, AvatarSize, false);
            _rewardsView = (RewardView)FactoryManager.Instance.Build<StateManager, Reward>(typeof(RewardView), _presentTemplate.ReceiveReward.Type, _stateManager, _presentTemplate.ReceiveReward);
            InitHeartSprite();
            InitButtons();

            // Id "-1" is shown as the "mayor" character. Other ids load asynchronously, and
            // OnDestroy removes the pending callback.
            if (_friendId == "-1")
            {
                CharacterInit();
            }
            else
            {
                stateManager.AllUsers.Get(friendId, OnFriendLoaded);
            }
        }

        private void CharacterInit()
        {
            Assets.game.modelsView.characters.BattleCharacterView character = _stateManager.Views.CharactersView.BattleCharacters["mayor"];
            _avatarView.Load(_stateManager.Display.ResourcesImageUrl + character.AvatarPath);
            NameLabel.text = Localization.Get(character.Name);
        }

        /// <summary>
        /// The callback can arrive after the row's objects are destroyed, and then NameLabel
        /// compares equal to null and the method returns. The female description applies only to
        /// receive rows, because reply rows use a different text.
        /// </summary>
        private void OnFriendLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null || NameLabel == null)
            {
                return;
            }

            if (_avatarView != null)
            {
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
            }
            NameLabel.text = socialConnect.SocialInfo.Name;
            if (socialConnect.SocialInfo.Sex == Sex.Female && !_isSend)
            {
                DescriptionLabel.text = Localization.Get("ui-get_user_present_description_w");
            }
        }

        /// <summary>
        /// UIDragScrollView lets a drag that starts on the button still scroll the list. A button
        /// made Inactive here keeps its click handler, and OnPresentClick rechecks the requirement.
        /// </summary>
        private void InitButtons()
        {
            GameObject parent = !_isSend ? GetPresentButtonPlacer : SendPresnetButtonPlacer;
            ButtonPlacer buttonPlacer = parent.GetComponent<ButtonPlacer>();
            GameObject go = _stateManager.Display.AddChild(parent, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            _buttonController = go.GetComponent<UiButtonTextController>();
            _buttonController.Init(_stateManager, buttonPlacer);
            _buttonController.TextLabel.text = Localization.Get(!_isSend ? "ui-achievements_get_award_btn" : "ui-send");
            _buttonController.gameObject.AddComponent<UIDragScrollView>();

            if (!_present.ReceiveRequirement.Check())
            {
                _buttonController.ChangeState(ButtonColor.Inactive);
            }

            UIEventListener.Get(_buttonController.gameObject).onClickCustom += OnPresentClick;
        }

        public void UpdateButtonState()
        {
            // && binds tighter than ||: reply rows go inactive when CheckSend fails for this
            // friend, and any row goes inactive when the receive requirement fails. Nothing here
            // reactivates a button.
            if (_isSend && !_stateManager.Player.PresentsEnergy.CheckSend(_friendId) || !_present.ReceiveRequirement.Check())
            {
                _buttonController.ChangeState(ButtonColor.Inactive);
            }
        }

        /// <summary>
        /// The first reward whose requirement passed sets the icon and the label, so amount 5 shows
        /// "+5"; if none pass, the heart keeps the prefab's look.
        /// </summary>
        private void InitHeartSprite()
        {
            foreach (RewardView rewardView in _rewardsView.RewardsView)
            {
                if (rewardView.RequirementPassed)
                {
                    modelsView.content.ContentView heartTemplate = _stateManager.Views.ContentsView[rewardView.IconMedium];
                    HeartSprite.atlas = _stateManager.Display.LoadAtlas(heartTemplate);
                    HeartSprite.spriteName = heartTemplate.Sprite;
                    HeartLabel.text = "+" + rewardView.Amount;
                    break;
                }
            }
        }

        /// <summary>
        /// The requirement is checked again because it may have changed since the button was built.
        /// The present is received before the reply is sent, and OnAnimationStart runs before Play
        /// so that the dialog can lift the row out of the grid first.
        /// </summary>
        public void OnPresentClick(GameObject go)
        {
            if (!_present.ReceiveRequirement.Check())
            {
                _buttonController.ChangeState(ButtonColor.Inactive);
                return;
            }
            _present.Receive(_friendId);

            if (_isSend)
            {
                _stateManager.Player.Presents[_present.ReplyId].Send(_friendId);
            }
            
            if (OnAnimationStart != null)
            {
                OnAnimationStart(this);
            }
            GetComponent<Animation>().Play(!_isSend ? "Receive_Present" : "Send_Present");
        }

        private void OnDestroy()
        {
            // Guarded because a row that never ran Init has no state manager.
            if (_stateManager != null)
            {
                _stateManager.AllUsers.RemoveCallback(_friendId, OnFriendLoaded);
            }
        }

        /// <summary>
        /// Listeners run while the GameObject still exists, so they can still read its components,
        /// as the dialog's OnItemDestroy does.
        /// </summary>
        public void DestroyItem()
        {
            if (OnDestroyed != null)
            {
                OnDestroyed(gameObject);
            }
            NGUITools.Destroy(gameObject);
        }
    }
}
