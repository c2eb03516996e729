/*
 * Shows a friend's avatar as a map marker that moves with a SplineAnimatorTarget. Init creates the
 * avatar view, which is filled when the friend's data arrives through a callback. SetPosition
 * places the marker, and SetTarget starts its movement toward another transform.
 */
using Assets.framework.models.social_connect;
using Assets.game.stateManager;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Map
{
    public class UiFriendMarkerView : MonoBehaviour
    {
        public GameObject Avatar;
        public GameObject AvatarPlace;

        private SplineAnimatorTarget _splineAnimator;
        private UiAvatarView _avatarView;
        private int _width;
        private int _height;

        private void Awake()
        {
            _splineAnimator = GetComponent<SplineAnimatorTarget>();
            // Stays disabled until SetPosition or SetTarget gives it endpoints.
            _splineAnimator.enabled = false;
        }

        public void Init(StateManager stateManager, string friendId, int width = 50, int height = 50)
        {
            _width = width;
            _height = height;

            _avatarView = stateManager.Display.AddChild(AvatarPlace, "ui_avatar_view").GetComponent<UiAvatarView>();
            _avatarView.Init(stateManager, _width, _height, false, 64);
            // The friend is fetched through a callback, and the photo loads only when that
            // callback returns.
            stateManager.AllUsers.Get(friendId, OnFriendLoaded);
        }

        private void OnFriendLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }

            // OnDestroy clears the avatar view, so a callback arriving after destruction loads
            // nothing.
            if (_avatarView != null)
            {
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
            }
        }

        public void SetPosition(Transform target)
        {
            transform.position = target.position;
            // With from and to equal, the marker stays at the target until SetTarget changes to.
            _splineAnimator.from = target;
            _splineAnimator.to = target;
            _splineAnimator.ResetToStart();
            _splineAnimator.enabled = true;
        }

        public void SetTarget(Transform target)
        {
            _splineAnimator.enabled = true;
            // from is left as the last SetPosition target, and the reset restarts the motion from
            // there.
            _splineAnimator.to = target;
            _splineAnimator.ResetToStart();
        }

        public void OnDestroy()
        {
            _avatarView = null;
        }
    }
}
