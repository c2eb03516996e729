/*
 * Places the accept/cancel tool panel for a given cell and chooses which arrow to show. On mobile,
 * cell ids below 24 move the panel down by 450 and show the top arrow. Otherwise, the bottom arrow
 * is shown instead. In portrait on mobile, cells whose id is a multiple of 8 shift the panel right
 * by 90, and cells whose next id is a multiple of 8 shift it left by 90. In both cases the arrows
 * move the opposite way, so they keep pointing at the cell.
 */
using UnityEngine;

namespace Assets.game.views.Builder
{
    public class UiDraggableToolPanelView : MonoBehaviour
    {
        public Animation AcceptButtonAnimation;
        public UISprite AcceptButton;
        public UISprite CancelButton;

        public UISprite TopArrow;
        public UISprite BottomArrow;

        public void UpdatePosition(int cellId)
        {
            // Example: cell 16 on mobile is lowered, while desktop is never lowered, so it always
            // shows the bottom arrow.
            bool lowerIsNeeded = (cellId < 24 && ScreenInfo.IsMobile);

            if (TopArrow != null)
            {
                TopArrow.enabled = lowerIsNeeded;
            }

            if (BottomArrow != null)
            {
                BottomArrow.enabled = !lowerIsNeeded;
            }

            // Example: cell 16 takes this branch with x 90, while cell 23 takes the next branch
            // with x -90.
            if ((cellId%8 == 0) && ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal)
            {
                transform.localPosition = lowerIsNeeded ? new Vector3(90, -450) : new Vector3(90, 0);

                if (TopArrow != null)
                {
                    TopArrow.transform.localPosition = new Vector3(-90, 270);
                }

                if (BottomArrow != null)
                {
                    BottomArrow.transform.localPosition = new Vector3(-90, 35);
                }
            }
            else if (((cellId + 1)%8 == 0) && ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal)
            {
                transform.localPosition = lowerIsNeeded ? new Vector3(-90, -450) : new Vector3(-90, 0);
                if (TopArrow != null)
                {
                    TopArrow.transform.localPosition = new Vector3(90, 270);
                }

                if (BottomArrow != null)
                {
                    BottomArrow.transform.localPosition = new Vector3(90, 35);
                }
            }
            else
            {
                // All other cells, landscape mode, and desktop keep the panel centred
                // horizontally.
                transform.localPosition = lowerIsNeeded ? new Vector3(0, -450) : Vector3.zero;

                if (TopArrow != null)
                {
                    TopArrow.transform.localPosition = new Vector3(0, 270);
                }

                if (BottomArrow != null)
                {
                    BottomArrow.transform.localPosition = new Vector3(0, 35);
                }
            }
        }
    }
}
