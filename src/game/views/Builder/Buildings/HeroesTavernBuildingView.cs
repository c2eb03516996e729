/*
 * Creates the tavern building's HUD. It instantiates the shared buttons HUD under the top panel
 * and, for the owner only, adds an "enter tavern" action button. The HUD is initialised with the
 * template, the building, this view, the friend flag and the first cell id. Clicking the button
 * hides the HUD and opens the tavern dialog, or a PvP locked dialog when the player's current PvP
 * requirement is not met.
 */
using Assets.game.views.Builder.BuildingUpgradeView;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Builder.Buildings
{
    public class HeroesTavernBuildingView : UiBuildingView
    {
        protected override void CreateHUDView()
        {
            var prefab = StateManager.Display.LoadPrefab("UIBuildingButtonsHud");
            var obj = (GameObject) Instantiate(prefab);
            obj.transform.parent = TopPanelPlace.transform;
            // The HUD is reset to zero position and unit scale after it is parented, so it takes
            // the top panel's placement instead of the prefab's.
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            UiBuildingButtonsHudView = obj.GetComponent<UiBuildingButtonsHud>();
            UiBuildingButtonsHudView.InitStateManager(StateManager);

            // Visitors to a friend's town get no tavern button. The button's last argument tells
            // it whether the next level exists and its upgrade check passes.
            if(!IsFriend)
            {
                var nextLevelId = Building.NextLevelId();
                var hasUpgrade = nextLevelId != null && Building.CheckUpgrade(nextLevelId);

                UiButtonController uiButtonController = UiBuildingButtonsHudView.AddActionButton(string.Empty, "ui-heroes_tavern_name", "building_menu_button_tavern", hasUpgrade);

                UIEventListener.Get(uiButtonController.gameObject).onClickCustom += OnEnterTavernClick;
            }

            // The building's first cell id is passed, or -1 when it has no cells.
            UiBuildingButtonsHudView.Init(StateManager, new object[]
                                                        {
                                                            BuildingTemplate,
                                                            Building,
                                                            this,
                                                            IsFriend,
                                                            Building.Cells.Count <= 0
                                                                ? -1
                                                                : Building.Cells[0]
                                                        });

            CreateBuildingName();
        }

        private void OnEnterTavernClick(GameObject go)
        {
            UiBuildingButtonsHudView.Hide();
            StateManager.Display.ShowDialog(!StateManager.Player.CurrentPvP.Requirement.Check() ? "UIPvpLockedView" : "UITavern");
        }
    }
}
