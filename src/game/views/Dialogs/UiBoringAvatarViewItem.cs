/*
 * Shows one user's avatar. Init creates an avatar view sized to AvatarPlace's widget. When an id
 * is given, it asks AllUsers for that user's social record and loads the record's photo URL when
 * the callback arrives.
 */
using Assets.framework.models.social_connect;
using Assets.game.Components.SocialAuth;
using Assets.game.stateManager;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiBoringAvatarViewItem : MonoBehaviour
    {
        public GameObject AvatarPlace;

        private UiAvatarView _avatarView;

        private StateManager _stateManager;
        private string _friendId;

        public void Init(StateManager stateManager, string friendId)
        {
            _stateManager = stateManager;
            _friendId = friendId;

            _avatarView = _stateManager.Display.AddChild(AvatarPlace, "ui_avatar_view").GetComponent<UiAvatarView>();
            // The widget's local size is cast to int for the avatar's dimensions, so 64.7 by 64.7
            // becomes 64 by 64.
            Vector2 size = AvatarPlace.GetComponent<UIWidget>().localSize;
            _avatarView.Init(stateManager, (int)size.x, (int)size.y);

            // A null or empty id leaves the avatar blank and skips the lookup.
            if (!string.IsNullOrEmpty(_friendId))
            {
                stateManager.AllUsers.Get(friendId, OnFriendLoaded);
            }
        }

        private void OnFriendLoaded(SocialConnect socialConnect)
        {
            // With no avatar view or no record, nothing is loaded and the avatar stays as
            // initialised.
            if (_avatarView == null || socialConnect == null)
            {
                return;
            }

            _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
        }
    }
}
