/*
 * Wraps a grid inside a scroll view and, on mobile, resets its clip area and switches grid and
 * scroll direction to match the screen orientation.
 */
using UnityEngine;

namespace Assets.game.views.Inventory
{
    public class UiScrollItemsView : MonoBehaviour
    {
        public UIGrid Grid;

        public UIScrollView ScrollView;

        public void Activate(bool enable)
        {
            gameObject.SetActive(enable);
            if (enable)
            {
                ScrollView.ResetPosition();
            }
        }

        private void Awake()
        {
            // Replaces any inspector value with the UIScrollView on this same object.
            ScrollView = GetComponent<UIScrollView>();
        }

        public void UpdateScroll(float width, float height)
        {
            if (!ScreenInfo.IsMobile)
            {
                return;
            }

            ScrollView.gameObject.transform.localPosition = Vector3.zero;
            ScrollView.panel.clipOffset = Vector2.zero;
            // Sets the clip to width by height around the origin, after clearing the offset and
            // position so the new region starts from zero.
            ScrollView.panel.baseClipRegion = new Vector4(0, 0, width, height);

            Grid.arrangement =
                ScreenInfo.IsHorizontal ? UIGrid.Arrangement.Horizontal : UIGrid.Arrangement.Vertical;

            ScrollView.movement =
                ScreenInfo.IsHorizontal ? UIScrollView.Movement.Horizontal : UIScrollView.Movement.Vertical;
            ScrollView.ResetPosition();
            // Grid is laid out again after the scroll reset so items follow the new arrangement.
            Grid.Reposition();
        }
    }
}
