/*
 * Picks which shop item to show for one building template: on mobile it sets up both
 * HorizontalItem and VerticalItem and shows only the one matching the orientation, and elsewhere
 * it uses only IpadItem. UpdateView and RefreshArrow forward to every item that was initialised,
 * while GetBuildingTemplate reads from the item shown for the current screen. ChangeView must run
 * again when mobile orientation changes so the visible item follows it.
 */
using Assets.framework.models.buildings;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using UnityEngine;

namespace Assets.game.views.Inventory
{
    public class UiShopItemSelector : MonoBehaviour
    {
        public UiShopItemView HorizontalItem;
        public UiShopItemView VerticalItem;
        public UiShopItemView IpadItem;

        public void Init(StateManager stateManager, BuildingTemplate buildingTemplate, UiBuilderView uiBuilderView, UIDraggableCamera draggableCamera, string _paintId = "")
        {
            if (ScreenInfo.IsMobile)
            {
                IpadItem.gameObject.SetActive(false);

                // Both mobile items are initialised up front so an orientation change only needs
                // ChangeView, with no new Init.
                HorizontalItem.Init(stateManager, buildingTemplate, uiBuilderView, _paintId);
                HorizontalItem.DragCamera.draggableCamera = draggableCamera;

                VerticalItem.Init(stateManager, buildingTemplate, uiBuilderView, _paintId);
                VerticalItem.DragCamera.draggableCamera = draggableCamera;

                // Shows the item for the current orientation right after set-up.
                ChangeView();
            }
            else
            {
                HorizontalItem.gameObject.SetActive(false);
                VerticalItem.gameObject.SetActive(false);
                IpadItem.gameObject.SetActive(true);

                IpadItem.Init(stateManager, buildingTemplate, uiBuilderView, _paintId);
            }
        }

        public void UpdateView(bool marked = false, bool locked = false)
        {
            if (ScreenInfo.IsMobile)
            {
                // Both mobile items are kept in step so the hidden one is current when the
                // orientation changes.
                HorizontalItem.UpdateView(marked, locked);
                VerticalItem.UpdateView(marked, locked);
            }
            else
            {
                IpadItem.UpdateView(marked, locked);
            }
        }

        public BuildingTemplate GetBuildingTemplate()
        {
            // Returns the template of the item visible for the current screen.
            if (ScreenInfo.IsMobile && ScreenInfo.IsHorizontal)
            {
                return HorizontalItem.BuildingTemplate;
            }
            else if (ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal)
            {
                return VerticalItem.BuildingTemplate;
            }
            else
            {
                return IpadItem.BuildingTemplate;
            }
        }

        public void RefreshArrow()
        {
            if (ScreenInfo.IsMobile)
            {
                HorizontalItem.RefreshArrow();
                VerticalItem.RefreshArrow();
            }
            else
            {
                IpadItem.RefreshArrow();
            }
        }

        public void ChangeView()
        {
            // Does nothing off mobile, where IpadItem stays active.
            if (ScreenInfo.IsMobile)
            {
                HorizontalItem.gameObject.SetActive(ScreenInfo.IsHorizontal);
                VerticalItem.gameObject.SetActive(!ScreenInfo.IsHorizontal);
            }
        }
    }
}
