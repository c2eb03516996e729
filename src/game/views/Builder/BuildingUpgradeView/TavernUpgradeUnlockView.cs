/*
 * Builds the tavern upgrade panel's list of heroes unlocked by the upgrade. Each entry in
 * UnlockedBuildingsOnUpgrade becomes a grid item showing that hero's model for the given level,
 * the hero name as a tooltip and a new-or-level caption. When all items are in place, the grid and
 * scroll view are repositioned.
 */
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using UnityEngine;

namespace Assets.game.views.Builder.BuildingUpgradeView
{
    public class TavernUpgradeUnlockView : UpgradeUnlockView
    {
        public UIGrid UnlocksGrid;
        public UIScrollView UnlockedItemsScrollView;

        public override void Init(StateManager stateManager, UiBuildingView buildingView)
        {
            // With fewer than five items the grid and its scroll content are centred, and dragging
            // is turned off when everything fits.
            if(buildingView.UnlockedBuildingsOnUpgrade.Count < 5)
            {
                UnlocksGrid.pivot = UIWidget.Pivot.Center;
                UnlockedItemsScrollView.contentPivot = UIWidget.Pivot.Center;
                UnlockedItemsScrollView.disableDragIfFits = true;
            }

            foreach (var item in buildingView.UnlockedBuildingsOnUpgrade)
            {
                var gameObject = NGUITools.AddChild(UnlocksGrid.gameObject, stateManager.Display.LoadPrefab("UIBuildingUpgradeUnlocksItemView"));
                var uiView = gameObject.GetComponent<UiBuildingUpgradeUnlocksItemView>();

                // The entry's key selects the hero and its value selects the level view, as a
                // string such as "0" or "2".
                var heroView = stateManager.Views.HeroesView[item.Key];
                var obj = stateManager.Display.AddChild(uiView.ItemPlacer, heroView.Levels[item.Value].HeroView);
                obj.transform.localScale = Vector3.one * 0.35f;

                gameObject.GetComponent<UIDragScrollView>().scrollView = UnlockedItemsScrollView;
                uiView.Init(stateManager);
                uiView.Tooltip.SetTitleKey(heroView.Name);
                uiView.Tooltip.Text = string.Empty;
                // Prefixing the level to the object name makes the item names differ by level.
                gameObject.name = item.Value + gameObject.name;
                // Level "0" shows a green background and the "new" caption. Any other value must
                // parse as an integer and is shown one higher, so "2" is displayed as level 3.
                if (item.Value == "0")
                {
                    uiView.BackgroundSprite.color = new Color(100.0f / 255, 170.0f / 255, 30.0f / 255, uiView.BackgroundSprite.color.a);
                    uiView.DescriptionLabel.text = Localization.Get("ui-it_new");
                }
                else
                {
                    uiView.BackgroundSprite.color = new Color(30.0f / 255, 130.0f / 255, 170.0f / 255, uiView.BackgroundSprite.color.a);
                    uiView.DescriptionLabel.text = Localization.Get("ui-lev") + (int.Parse(item.Value) + 1);
                }
            }
            // The grid and scroll view are reset only after every child has been added, so the
            // layout includes all items.
            UnlocksGrid.Reposition();
            UnlockedItemsScrollView.ResetPosition();
            UnlockedItemsScrollView.UpdatePosition();
        }
    }
}
