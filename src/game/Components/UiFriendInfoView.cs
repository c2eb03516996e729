/*
 * Displays a friend's name, avatar and pvp static resource amount. Init builds the resource and
 * avatar views at once and requests the user's social data by id. When the data arrives,
 * OnPlayerLoaded fills in the name and avatar photo, and OnDestroy removes that pending callback.
 */
using Assets.game.stateManager;
using UnityEngine;
using Assets.game.Components.ResourcesLoad;
using Assets.game.views.Widgets;

namespace Assets.game.Components
{
    public class UiFriendInfoView : MonoBehaviour
    {
        public GameObject StaticResourcePlacer;
        public UILabel UserNameLabel;
        public GameObject AvatarPlacer;
        public int AvatarSize;
        private UiAvatarView _avatarView;
        private string _userId;
        private StateManager _stateManager;

        public void Init(StateManager stateManager, string userId, int pvpAmount)
        {
            _stateManager = stateManager;
            _userId = userId;
            var pvpGo = stateManager.Display.AddChild(StaticResourcePlacer, "UiStaticResourceNBView", false);
            var pvp = pvpGo.GetComponent<UiStaticResourceView>();
            pvp.Init(stateManager, stateManager.Player.StaticResources["pvp"], pvpAmount);

            // Both avatar dimensions use AvatarSize, giving a square avatar.
            _avatarView = stateManager.Display.AddChild(AvatarPlacer, "ui_avatar_view").GetComponent<UiAvatarView>();
            _avatarView.Init(stateManager, AvatarSize, AvatarSize);

            // The callback may run later; it checks its views for null and ignores a null result.
            stateManager.AllUsers.Get(userId, OnPlayerLoaded);
        }

        void OnDestroy()
        {
            // Skipped when Init never ran, since the callback is only registered there.
            if (_stateManager != null)
            {
                _stateManager.AllUsers.RemoveCallback(_userId, OnPlayerLoaded);
            }
        }

        public void ChangeOrientation(GameObject parent)
        {
            transform.SetParent(parent.transform, false);
        }

        void OnPlayerLoaded(Assets.framework.models.social_connect.SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }
            if (UserNameLabel != null)
            {
				UserNameLabel.text = socialConnect.SocialInfo.Name;
            }
            if (_avatarView != null)
            {
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl, 1);
            }
        }

    }
}
