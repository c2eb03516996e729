/*
 * Drives one row of a friends rating list. Init fills place and score, or switches to an "add new
 * friend" layout, creates an avatar child and asks AllUsers for the friend's social data.
 * OnFriendLoaded later fills the name and invite text. Clicks send a present, or open the social
 * service's request box for this friend and briefly show the outcome on the invite label.
 * OnDestroy unregisters the pending AllUsers callback.
 */
namespace Assets.game.Components
{
    using Assets.AssetLib;
    using Assets.framework.models.friendsEnergy;
    using Assets.framework.models.presents;
    using Assets.framework.models.social_connect;
    using Assets.framework.social.requests;
    using Assets.framework.social.requests.responses;
    using Assets.game.Components.SocialAuth;
    using Assets.game.logger;
    using Assets.game.stateManager;
    using Assets.game.views.rewards;
    using Assets.game.views.Widgets;
    using assets.framework.core.factories;
    using assets.framework.models.rewards;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class UIPlayerRatingView : MonoBehaviour
    {
        public UILabel PlaceLabel;
        public UILabel NameLabel;
        public UILabel ScoreLabel;
        public GameObject AvatarPlace;
        public int AvatarSize;
        public UISprite ResourceSprite;
        public UILabel ResourceAmount;
        public UISprite AddNewUserSprite;
        public UILabel AddNewUserLabel;

        public UISprite PlayerBackground;

        private UiAvatarView _avatarView;
        private string _friendId;
        private Present _present;
        private StateManager _stateManager;
        private int _score;
        private int _place;

        /// <summary>
        /// isPlayer turns the background on and the labels red. The social lookup is started last,
        /// so a callback that runs at once already finds _avatarView created.
        /// </summary>
        public void Init(StateManager stateManager, string friendId, int score, int place, bool isEven, bool isPlayer = false, bool isAddNewFriend = false)
        {
            _stateManager = stateManager;
            _friendId = friendId;
            _score = score;
            _place = place;
            PlayerBackground.enabled = isPlayer;
            if (isPlayer)
            {
                NameLabel.color = Color.red;
                PlaceLabel.color = Color.red;
                ScoreLabel.color = Color.red; ;
            }

            if (!isAddNewFriend)
            {
                InitAppUser();
            }
            else
            {
                InitNewUser();
            }

            _avatarView = _stateManager.Display.AddChild(AvatarPlace, "ui_avatar_view").GetComponent<UiAvatarView>();
            _avatarView.Init(_stateManager, AvatarSize, AvatarSize, false);

            stateManager.AllUsers.Get(friendId, OnFriendLoaded);
        }

        private void InitAppUser()
        {
            // _present must be set before SetPresent reads it.
            _present = GetPresent();
            SetPresent();
            PlaceLabel.text = _place + ".";
            ScoreLabel.text = _score.ToString();
            AddNewUserSprite.gameObject.SetActive(false);
        }

        private void InitNewUser()
        {
            PlaceLabel.gameObject.SetActive(false);
            ScoreLabel.gameObject.SetActive(false);
            NameLabel.gameObject.SetActive(false);
            ScoreLabel.gameObject.SetActive(false);
            AddNewUserSprite.gameObject.SetActive(true);
            ResourceSprite.gameObject.SetActive(false);
            AddNewUserLabel.text = Localization.Get("ui-add_new_friend");
        }

        /// <summary>
        /// Returns null on the player's own row. Otherwise it returns the first entry of the
        /// player's Presents in enumeration order, or null when there are none.
        /// </summary>
        private Present GetPresent()
        {
            if (_friendId == _stateManager.Player.Id)
            {
                return null;
            }
            foreach (var present in _stateManager.Player.Presents)
            {
                Present selfPresent = present.Value;
                return selfPresent;
            }

            return null;
        }

        private void SetPresent()
        {
            if (_present != null)
            {
                var rewardView = (RewardView)FactoryManager.Instance.Build<StateManager, Reward>(typeof(RewardView), _present.ReceiveReward.Type, _stateManager, _present.ReceiveReward);
                // Each reward with a medium icon overwrites the amount text, so the last one wins.
                // For example, rewards of 5 and 10 both with icons show "+10".
                foreach (var rewardMain in rewardView.RewardsView)
                {
                    if (rewardMain.IconMedium != null)
                    {
                        ResourceAmount.text = "+" + rewardMain.Amount;
                    }
                }
                ResourceSprite.gameObject.SetActive(true);

                // The icon stays visible but is greyed when CheckSend reports this friend cannot
                // receive a present now.
                if (!_stateManager.Player.PresentsEnergy.CheckSend(_friendId))
                {
                    ResourceSprite.color = Color.gray;
                }
            }
            else
            {
                ResourceSprite.gameObject.SetActive(false);
            }
        }

        private void OnFriendLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }
            if (_avatarView != null)
            {
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
            }
            // Unity's null check also treats destroyed labels as null. The invite text is the
            // localized prefix, a newline, then the friend's name.
            if (NameLabel != null && AddNewUserLabel != null)
            {
                NameLabel.text = socialConnect.SocialInfo.Name;
                AddNewUserLabel.text = string.Format("{0}\n{1}", Localization.Get("ui-invate"), NameLabel.text);
            }
        }

        /// <summary>
        /// Requires an Animation component on this object with "sendPresent" and "notAllowPresent"
        /// clips.
        /// </summary>
        public void OnPresentClick()
        {
            PresentsEnergy presentsEnergy = _stateManager.Player.PresentsEnergy;
            if (_present != null && presentsEnergy.CheckSend(_friendId))
            {
                _present.Send(_friendId);
                gameObject.GetComponent<Animation>().Play("sendPresent");

            }
            else
            {
                gameObject.GetComponent<Animation>().Play("notAllowPresent");
            }
        }

        public void OnAddNewUserClick()
        {
            // Looks up social data for the service's Uid, not the friend, because the request box
            // needs the sender's info.
            _stateManager.AllUsers.Get(_stateManager.Service.Uid, OnPlayerSocialLoaded);
        }

        private void OnPlayerSocialLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null || _stateManager == null)
            {
                return;
            }

            var service = _stateManager.SocialServices.SocialService;
            // Picks the entry for the active social service's type and sends the request to this
            // single friend.
            var info = socialConnect.Data[_stateManager.SocialServices.SocialService.Type];

            var friends = new List<string>();
            friends.Add(_friendId);

            service.ShowBoxRequest(info, friends, _stateManager.Views.SocialAttachments["invite_friend_post"], OnBoxRequestSuccess, OnBoxRequestError, OnBoxRequestCancell);
        }

        private void OnBoxRequestSuccess(IRequestResponse response)
        {
            var showResponse = (IShowBoxRequestResponse)response;
            GameLogger.Log("OnWallPostSuccess: " + showResponse.Response);
            StartCoroutine(ShowPhrase("Сообщение отправлено"));
        }

        /// <summary>
        /// Cancelling only logs, so the label is left as it is.
        /// </summary>
        private void OnBoxRequestCancell(string error)
        {
            GameLogger.Log("OnWallPostError: " + error);
        }
        private void OnBoxRequestError(string error)
        {
            GameLogger.Log("OnWallPostError: " + error);
            StartCoroutine(ShowPhrase("Не удалось отправить"));
        }

        /// <summary>
        /// Disables the button's collider and greys it for one second while the phrase shows, then
        /// restores the saved text and state.
        /// </summary>
        private IEnumerator ShowPhrase(string phrase)
        {
            var temp = AddNewUserLabel.text;
            AddNewUserSprite.GetComponent<BoxCollider>().enabled = false;
            AddNewUserSprite.color = Color.gray;
            AddNewUserLabel.text = phrase;

            yield return new WaitForSeconds(1);
            AddNewUserLabel.text = temp;
            AddNewUserSprite.GetComponent<BoxCollider>().enabled = true;
            AddNewUserSprite.color = Color.white;
        }

        /// <summary>
        /// Removing the callback keeps a late AllUsers response from reaching this destroyed row.
        /// </summary>
        private void OnDestroy()
        {
            if (_stateManager != null)
            {
                _stateManager.AllUsers.RemoveCallback(_friendId, OnFriendLoaded);
            }
        }

        public void DestroyPresent()
        {
            NGUITools.Destroy(ResourceSprite.gameObject);
        }
    }
}
