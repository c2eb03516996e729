/*
 * Adds two buttons to a building's HUD, one for the template with id storage_gold_illusion and one
 * for storage_food_illusion. Each button hosts a panel item view whose OnItemClick runs when
 * either the button or the item is clicked. CreateHUDView collects templates whose view category
 * is illusion, sorts them by view Order and builds the item views under the button icons. Each
 * time the HUD is shown, UpdateData refreshes both item views and switches off a button whose item
 * reports IsMaxPlaced. A friend's view gets neither buttons nor items.
 */
using System.Collections.Generic;
using Assets.framework.models.buildings;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Builder.Illusion;
using UnityEngine;

namespace Assets.game.views.Builder.Buildings {
    public class UiIllusionBuildingView : UiBuildingView {
        private const string IllusionCategoryName = "illusion";

        private UiButtonController _illusionGoldButton;
        private UiButtonController _illusionFoodButton;
        private UiReducedBuildingUpgradeIllusionItemView _illusionGoldItemView;
        private UiReducedBuildingUpgradeIllusionItemView _illusionFoodItemView;
        /// <summary>
        /// Template table of builder map "0"; SortedBuildings uses it to turn view keys into
        /// templates.
        /// </summary>
        private BuildingTemplates _buildingTemplates;

        protected override void CreateHUDView() {
            var prefab = StateManager.Display.LoadPrefab("UIBuildingButtonsHud");
            GameObject buildingButtons = (GameObject) Instantiate(prefab);
            buildingButtons.transform.parent = TopPanelPlace.transform;
            buildingButtons.transform.localPosition = Vector3.zero;
            buildingButtons.transform.localScale = Vector3.one;
            UiBuildingButtonsHudView = buildingButtons.GetComponent<UiBuildingButtonsHud>();
            UiBuildingButtonsHudView.InitStateManager(StateManager);


            var buildingsCategories = new Dictionary<string, List<BuildingTemplate>>();
            // Must be assigned before SortedBuildings, which indexes it.
            _buildingTemplates = StateManager.Player.BuilderMaps["0"].Buildings;
            SortedBuildings(StateManager, ref buildingsCategories);
            if (!IsFriend) {
                // Buttons are added before InstantiateBuildings because the item views are
                // parented under their icons.
                _illusionGoldButton = UiBuildingButtonsHudView.AddIllusionButton();
                UIEventListener.Get(_illusionGoldButton.gameObject).onClickCustom += OnIllusionGoldClicked;
                _illusionFoodButton = UiBuildingButtonsHudView.AddIllusionButton();
                UIEventListener.Get(_illusionFoodButton.gameObject).onClickCustom += OnIllusionFoodClicked;

                InstantiateBuildings(buildingsCategories);
                UiBuildingButtonsHudView.OnShowAction += UpdateData;
            }

            // -1 marks a building that occupies no cell.
            var activeCell = Building.Cells.Count <= 0 ? -1 : Building.Cells[0];
            var arguments = new object[] { BuildingTemplate, Building, this, IsFriend, activeCell };
            UiBuildingButtonsHudView.Init(StateManager, arguments);
            CreateBuildingName();
        }

        /// <summary>
        /// A button stays usable only while its item is not at its placement limit. Mobile toggles
        /// the whole GameObject, other platforms call the controller's SetActive, and both update
        /// the sprites.
        /// </summary>
        private void UpdateData() {
            _illusionGoldItemView.UpdateData();
            _illusionFoodItemView.UpdateData();
            _illusionGoldItemView.GetAmountDescr();
            _illusionFoodItemView.GetAmountDescr();

            bool needActivate = !_illusionGoldItemView.IsMaxPlaced();
            if(ScreenInfo.IsMobile) {
                _illusionGoldButton.gameObject.SetActive(needActivate);
            } else {    
                _illusionGoldButton.SetActive(needActivate);
            }
            _illusionGoldButton.SetActiveSprites(needActivate);

            needActivate = !_illusionFoodItemView.IsMaxPlaced();
            if(ScreenInfo.IsMobile) {
                _illusionFoodButton.gameObject.SetActive(needActivate);
            } else {    
                _illusionFoodButton.SetActive(needActivate);
            }
            _illusionFoodButton.SetActiveSprites(needActivate);
        }

        private void InstantiateBuildings(Dictionary<string, List<BuildingTemplate>> buildingCategories) {
            var buildingPrefab = StateManager.Display.LoadPrefab("illusion_panel_item");
            foreach (var cat in buildingCategories) {
                foreach (var building in cat.Value) {
                    // Templates are matched by fixed id; any other illusion template is sorted but
                    // gets no button.
                    if (building.Id == "storage_gold_illusion") {
                        // The item view replaces the button's icon, and clicks on the item go to
                        // the same handler as the button.
                        _illusionGoldItemView = ((GameObject) NGUITools.AddChild(_illusionGoldButton.Icon.gameObject, buildingPrefab))
                            .GetComponent<UiReducedBuildingUpgradeIllusionItemView>();
                        _illusionGoldItemView.Init(StateManager, building, UiBuilderView);
                        _illusionGoldButton.Icon.enabled = false;
                        DisableClickGameObjects.Add(_illusionGoldItemView.gameObject);
                        UIEventListener.Get(_illusionGoldItemView.gameObject).onClickCustom += OnIllusionGoldClicked;
                        _illusionGoldButton.UpdateActiveSprites();
                    }
                    if (building.Id == "storage_food_illusion") {
                        _illusionFoodItemView = ((GameObject) NGUITools.AddChild(_illusionFoodButton.Icon.gameObject, buildingPrefab))
                            .GetComponent<UiReducedBuildingUpgradeIllusionItemView>();
                        _illusionFoodItemView.Init(StateManager, building, UiBuilderView);
                        _illusionFoodButton.Icon.enabled = false;
                        DisableClickGameObjects.Add(_illusionFoodItemView.gameObject);
                        UIEventListener.Get(_illusionFoodItemView.gameObject).onClickCustom += OnIllusionFoodClicked;
                        _illusionFoodButton.UpdateActiveSprites();
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the gold button and its item view: runs the item's click action, refreshes its
        /// data and closes the HUD.
        /// </summary>
        private void OnIllusionGoldClicked(GameObject go) {
            _illusionGoldItemView.OnItemClick();
            _illusionGoldItemView.UpdateData();
            UiBuildingButtonsHudView.Hide();
        }

        private void OnIllusionFoodClicked(GameObject go) {
            _illusionFoodItemView.OnItemClick();
            _illusionFoodItemView.UpdateData();
            UiBuildingButtonsHudView.Hide();
        }

        /// <summary>
        /// Fills buildingCategories with one list per category, here only illusion, then
        /// insertion-sorts each list by the Order of its view.
        /// </summary>
        private void SortedBuildings(StateManager stateManager, ref Dictionary<string, List<BuildingTemplate>> buildingCategories) {
            var views = stateManager.Views.BuilderMapsView["0"].BuildingsView;
            foreach (var cat in views) {
                var catName = cat.Value.Category;
                if (catName != IllusionCategoryName) {
                    continue;
                }
                if (!buildingCategories.ContainsKey(catName)) {
                    buildingCategories.Add(catName, new List<BuildingTemplate>());
                }

                // Keys of BuildingsView are template ids, so the same key finds the template.
                var buildingTemplate = _buildingTemplates[cat.Key];
                buildingCategories[catName].Add(buildingTemplate);
            }
            foreach (var cat in buildingCategories.Values) {
                // Insertion sort, e.g. Orders 3, 1, 2 become 1, 2, 3. Only a strictly greater
                // Order is shifted, so equal Orders keep their relative order.
                for (var i = 1; i < cat.Count; i++) {
                    var currentValue = cat[i];
                    var j = i - 1;
                    var view = stateManager.Views
                            .BuilderMapsView["0"].BuildingsView[currentValue.Id];
                    for (; j >= 0 && stateManager.Views
                            .BuilderMapsView["0"].BuildingsView[cat[j].Id].Order > view.Order; j--) {
                        cat[j + 1] = cat[j];
                    }
                    cat[j + 1] = currentValue;
                }
            }
        }
    }
}
