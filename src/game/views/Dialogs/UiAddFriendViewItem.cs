/*
 * A list row for one social friend. Init creates an avatar view under AvatarPlace, then fills the
 * photo and name from the given ISocialInfo. Set reuses that avatar view to show a different
 * friend. Send works only when the row's toggle is on and nothing has been sent yet: it first
 * loads the current player's SocialConnect through AllUsers, then asks the active social service
 * to show a request box addressed to this friend's Uid. The box's outcomes are only logged. Init
 * must run before Set or Send, because both rely on _stateManager and _avatarView.
 */
using System.Collections.Generic;
using Assets.framework.models.social_connect;
using Assets.game.Components.SocialAuth;
using Assets.game.logger;
using Assets.game.stateManager;
using Assets.game.views.Widgets;
using Assets.framework.social.requests.responses;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiAddFriendViewItem : MonoBehaviour
    {
        [HideInInspector]
        public ISocialInfo FriendId;

        public GameObject AvatarPlace;
        public UILabel NameLabel;
        public UIToggle Toggle;
        public int AvatarSize;

        /// <summary>
        /// Becomes true once the player's record has loaded and a request box has been asked for.
        /// After that, later Send calls return at once, even if Set has since switched the row to
        /// another friend.
        /// </summary>
        private bool _isSent;
        private UiAvatarView _avatarView;

        private StateManager _stateManager;

        public void Init(StateManager stateManager, ISocialInfo friendId)
        {
            _stateManager = stateManager;
            FriendId = friendId;

            _avatarView = _stateManager.Display.AddChild(AvatarPlace, "ui_avatar_view").GetComponent<UiAvatarView>();
            _avatarView.Init(_stateManager, AvatarSize, AvatarSize);


            OnFriendLoaded();
        }

        public void Set(ISocialInfo friendId)
        {
            FriendId = friendId;

            // Set re-initialises the avatar created in Init instead of adding another one, so it
            // needs Init to have run first.
            _avatarView.Init(_stateManager, AvatarSize, AvatarSize);

            OnFriendLoaded();
        }

        private void OnFriendLoaded()
        {
            // Without an avatar view the photo is skipped, but the name label is still filled.
            if (_avatarView != null)
            {
                _avatarView.Load(FriendId.PhotUrl);
            }

            NameLabel.text = FriendId.Name;
        }

        public void Send()
        {
            if (_isSent) return;
            // Unticked rows return here, so a caller can call Send on every row and only the
            // selected friends get a request.
            if (!Toggle.value) return;

            _stateManager.AllUsers.Get(_stateManager.Service.Uid, OnPlayerSocialLoaded);
        }

        private void OnPlayerSocialLoaded(SocialConnect socialConnect)
        {
            // A null record returns before _isSent is set, so a later Send can try again.
            if (socialConnect == null)
            {
                return;
            }

            if (_stateManager != null)
            {
                var service = _stateManager.SocialServices.SocialService;
                // The player's Data is indexed by the service's Type, so the entry for the active
                // network is passed along with a one-element recipient list and the
                // "invite_friend_post" attachment.
                service.ShowBoxRequest(socialConnect.Data[service.Type], new List<string> { FriendId.Uid },
                    _stateManager.Views.SocialAttachments["invite_friend_post"], OnBoxRequestSuccess,
                    OnBoxRequestError, OnBoxRequestCancell);
            }

            // Set right after the box is requested, not in the success callback, so a cancelled or
            // failed box still blocks resending.
            _isSent = true;
        }

        private void OnBoxRequestSuccess(IRequestResponse response)
        {
            // The cast assumes the service returns an IShowBoxRequestResponse; any other response
            // type throws InvalidCastException.
            var val = (IShowBoxRequestResponse) response;
            GameLogger.Log("OnBoxRequestSuccess: " + val.Response);
        }

        private void OnBoxRequestError(string error)
        {
            GameLogger.Log("OnBoxRequestError: " + error);
        }

        private void OnBoxRequestCancell(string error)
        {
            GameLogger.Log("OnBoxRequestCancell: " + error);
        }
    }
}
