/*
 * Shows and hides a set of friend markers by playing show and hide animations when the pointer
 * hovers over or clicks this object. Two flags track whether the markers are shown and whether a
 * click has toggled them since the last hover exit, so hovering does not undo a click.
 */
using UnityEngine;

namespace Assets.game.views.Map
{
    public class FriendMarkersController : MonoBehaviour
    {
        public Animation MarkersAnimation;

        public GameObject MarkerPlace1;
        public GameObject MarkerPlace2;
        public GameObject MarkerPlace3;

        private bool _isShow;
        /// <summary>
        /// Set by a click and cleared on hover exit; while it is set, hovering in does not show
        /// markers that a click just hid.
        /// </summary>
        private bool _isClicked;

        //===============================================================
        //[CALLBACKS START]
        //===============================================================

        void Awake()
        {
            UIEventListener.Get(gameObject).onClickCustom += OnMarkersClick;
            UIEventListener.Get(gameObject).onHover += OnMarkersHover;
        }

        //===============================================================
        //[CALLBACKS END]
        //===============================================================

        private void OnMarkersHover(GameObject go, bool state)
        {
            if (state)
            {
                if (_isShow || _isClicked)
                {
                    return;
                }

                _isShow = true;
                MarkersAnimation.Play("ShowFriendMarkers");
                return;
            }

            // Hover exit always clears the click flag, even when there is nothing to hide.
            _isClicked = false;

            if (!_isShow)
            {
                return;
            }
             
            _isShow = false;
            MarkersAnimation.Play("HideFriendMarkers");
        }

        private void OnMarkersClick(GameObject go)
        {
            MarkersAnimation.Play(_isShow ? "HideFriendMarkers" : "ShowFriendMarkers");
            _isShow = !_isShow;
            _isClicked = true;
        }

    }
}
