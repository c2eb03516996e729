/*
 * Moves the shared inventory object under one of three layout roots (iPad, mobile landscape or
 * mobile portrait) and matches backgrounds, marker positions and scroll settings to that root.
 * ChangeParent is the entry point: it reparents through SetParent, switches the backgrounds, and
 * starts the RefreshView coroutine, which sizes the scroll panel and resets its position at the
 * end of the frame. The animation and blank-item methods act on all three layouts at once,
 * whichever one is in use.
 */
using System.Collections;
using Assets.game.views.Inventory;
using UnityEngine;

namespace Assets.game.views.Inventory
{
    public class UiInventoryRootSelecor : MonoBehaviour
    {
        public GameObject RootIpad;
        public GameObject RootMobileHorizontal;
        public GameObject RootMobileVertical;

        public UiInventoryBackgroundController RootIpadBackground;
        public UiInventoryBackgroundController RootMobileHorizontalBackground;
        public UiInventoryBackgroundController RootMobileVerticalBackground;

        public UIWidget IpadWidget;
        public UIWidget MobileHorizontalWidget;
        public UIWidget MobileVerticalWidget;

        /// <summary>
        /// Marker transforms whose local positions are copied onto the close button and the defence
        /// object for each layout.
        /// </summary>
        public Transform CloseButtonPositionIpad;
        public Transform CloseButtonPositionMobileHorizontal;
        public Transform CloseButtonPositionMobileVertical;

        public Transform DefenceObjectPositionIpad;
        public Transform DefenceObjectPositionMobileHorizontal;
        public Transform DefenceObjectPositionMobileVertical;

        public GameObject InventoryObject;

        public Animation IpadAnimation;
        public Animation MobileHorizontalAnimation;
        public Animation MobileVerticalAnimation;

        /// <summary>
        /// Clip names that ShowAnimation and HideAnimation pass to Animation.Play on the matching
        /// component.
        /// </summary>
        private const string _iPadAnimationShowName = "ShowInventoryIpad";
        private const string _iPadAnimationHideName = "HideInventoryIpad";

        private const string _mobileHorizontalAnimationShowName = "ShowInventoryMobileHorizontal";
        private const string _mobileHorizontalAnimationHideName = "HideInventoryMobileHorizontal";

        private const string _mobileVerticalAnimationShowName = "ShowInventoryMobileVertical";
        private const string _mobileVerticalAnimationHideName = "HideInventoryMobileVertical";

        /// <summary>
        /// Any device that is not mobile uses the iPad layout, while mobile chooses by
        /// ScreenInfo.IsHorizontal. The drop object is placed at the local position of the chosen
        /// layout's widget.
        /// </summary>
        public void ChangeParent(UIScrollView scroll, GameObject closeButton, GameObject defenceObject,
            GameObject dropObject)
        {
            if (!ScreenInfo.IsMobile)
            {
                SetParent(RootIpad.transform);

                RootIpadBackground.gameObject.SetActive(true);
                RootMobileHorizontalBackground.gameObject.SetActive(false);
                RootMobileVerticalBackground.gameObject.SetActive(false);

                // The coroutine runs on this component, so Unity stops it if this GameObject is
                // deactivated before the frame ends.
                StartCoroutine(RefreshView(IpadWidget, scroll));

                closeButton.transform.localPosition = CloseButtonPositionIpad.localPosition;
                defenceObject.transform.localPosition = DefenceObjectPositionIpad.localPosition;
                dropObject.transform.localPosition = IpadWidget.transform.localPosition;
            }
            else
            {

                SetParent(ScreenInfo.IsHorizontal
                    ? RootMobileHorizontal.transform
                    : RootMobileVertical.transform);

                RootIpadBackground.gameObject.SetActive(false);
                RootMobileHorizontalBackground.gameObject.SetActive(ScreenInfo.IsHorizontal);
                RootMobileVerticalBackground.gameObject.SetActive(!ScreenInfo.IsHorizontal);

                StartCoroutine(RefreshView(ScreenInfo.IsHorizontal
                    ? MobileHorizontalWidget
                    : MobileVerticalWidget, scroll));

                closeButton.transform.localPosition = ScreenInfo.IsHorizontal
                    ? CloseButtonPositionMobileHorizontal.localPosition
                    : CloseButtonPositionMobileVertical.localPosition;

                defenceObject.transform.localPosition = ScreenInfo.IsHorizontal
                    ? DefenceObjectPositionMobileHorizontal.localPosition
                    : DefenceObjectPositionMobileVertical.localPosition;

                dropObject.transform.localPosition = ScreenInfo.IsHorizontal
                    ? MobileHorizontalWidget.transform.localPosition
                    : MobileVerticalWidget.transform.localPosition;

                // Mobile sizes swap with orientation: 500 wide by 1536 high in landscape, and 1536
                // by 500 in portrait. The iPad branch leaves the size unchanged.
                var localSize = InventoryObject.GetComponent<UIWidget>();
                localSize.width = ScreenInfo.IsHorizontal ? 500 : 1536;
                localSize.height = ScreenInfo.IsHorizontal ? 1536 : 500;
            }
        }

        /// <summary>
        /// Clips the panel to the widget's width and height from the origin. On mobile it scrolls
        /// along the long side, vertically in landscape and horizontally in portrait.
        /// </summary>
        private IEnumerator RefreshView(UIWidget widget, UIScrollView scroll)
        {
            scroll.panel.SetRect(0, 0, widget.width, widget.height);
            if (ScreenInfo.IsMobile)
            {
				scroll.movement = ScreenInfo.IsHorizontal ? UIScrollView.Movement.Vertical : UIScrollView.Movement.Horizontal;
            }
            // Clearing clipOffset and moving the scroll onto the widget drops any scroll position
            // left over from the previous layout.
            scroll.panel.clipOffset = Vector2.zero;
            scroll.transform.localPosition = widget.transform.localPosition;

            // ResetPosition waits until the end of the frame, after the changes above have been
            // applied.
            yield return new WaitForEndOfFrame();
            scroll.ResetPosition();
        }

        /// <summary>
        /// Assigning Transform.parent keeps the world position, so the local position is zeroed to
        /// snap the object onto the new root.
        /// </summary>
        private void SetParent(Transform parent)
        {
            InventoryObject.transform.parent = parent;
            InventoryObject.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Plays on all three layouts, whichever one is in use.
        /// </summary>
        public void ShowAnimation()
        {
            IpadAnimation.Play(_iPadAnimationShowName);
            MobileHorizontalAnimation.Play(_mobileHorizontalAnimationShowName);
            MobileVerticalAnimation.Play(_mobileVerticalAnimationShowName);
        }

        public void HideAnimation()
        {
            IpadAnimation.Play(_iPadAnimationHideName);
            MobileHorizontalAnimation.Play(_mobileHorizontalAnimationHideName);
            MobileVerticalAnimation.Play(_mobileVerticalAnimationHideName);
        }

        /// <summary>
        /// Forwarded to all three background controllers so that every layout shows the same state.
        /// </summary>
        public void SetBlankItemsActive(bool isActive)
        {
            RootIpadBackground.SetBlankItemsActive(isActive);
            RootMobileHorizontalBackground.SetBlankItemsActive(isActive);
            RootMobileVerticalBackground.SetBlankItemsActive(isActive);
        }
    }
}
