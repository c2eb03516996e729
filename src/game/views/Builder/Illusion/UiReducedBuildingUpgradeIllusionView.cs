/*
 * Fills a grid with one item for each building template in the illusion category on builder map
 * "0". Init collects those templates from the player's map, orders them by their view's Order,
 * then clears the grid and instantiates a copy of Item for each one, initialising it and keeping
 * it in _children. UpdateData refreshes every created item in place without rebuilding the grid.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.buildings;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings;
using Assets.game.modelsView.buildings;
using UnityEngine;

namespace Assets.game.views.Builder.Illusion
{
    public class UiReducedBuildingUpgradeIllusionView : MonoBehaviour
    {
        private const string IllusionCategoryName = "illusion";

        public UIGrid GridPlace;
        public GameObject Item;

        private BuildingTemplates _buildingTemplates;
        private UiBuilderView _uiBuilderView;
        /// <summary>
        /// Filled by InstanceBuildings; it stays null until Init runs, which is why UpdateData
        /// checks it.
        /// </summary>
        private List<UiReducedBuildingUpgradeIllusionItemView> _children;

        public void Init(StateManager stateManager, UiBuilderView uiBuilderView)
        {
            _uiBuilderView = uiBuilderView;
            _children = new List<UiReducedBuildingUpgradeIllusionItemView>();
            Dictionary<string, List<BuildingTemplate>> buildingCategories = new Dictionary<string, List<BuildingTemplate>>();
            _buildingTemplates = stateManager.Player.BuilderMaps["0"].Buildings;
            SortedBuildings(stateManager, ref buildingCategories);
            InstanceBuildings(stateManager, buildingCategories);
        }

        /// <summary>
        /// Only views whose Category equals illusion are kept, so the dictionary ends up with at
        /// most one key; each template is looked up in the player's templates by its view's key.
        /// </summary>
        private void SortedBuildings(StateManager stateManager, ref Dictionary<string, List<BuildingTemplate>> buildingCategories)
        {
            BuildingsView buildingsViewdata = stateManager.Views.BuilderMapsView["0"].BuildingsView;
            foreach (var itemBuildingTemplate in buildingsViewdata)
            {
                var category = itemBuildingTemplate.Value.Category;
                if (category == IllusionCategoryName)
                {
                    if (!buildingCategories.ContainsKey(category))
                    {
                        buildingCategories.Add(category, new List<BuildingTemplate>());
                    }
                    buildingCategories[category].Add(_buildingTemplates[itemBuildingTemplate.Key]);
                }
            }

            foreach (var item in buildingCategories.Values)
            {
                // Insertion sort by ascending Order; the strict > keeps templates with equal Order
                // in the order the views were enumerated. For example, orders 3, 1, 2 end up as 1,
                // 2, 3.
                for (int i = 1; i < item.Count; i++)
                {
                    var current = item[i];
                    int j = i - 1;
                    BuildingView currentValue = stateManager.Views.BuilderMapsView["0"].BuildingsView[current.Id];
                    while (j >= 0 && stateManager.Views.BuilderMapsView["0"].BuildingsView[item[j].Id].Order > currentValue.Order)
                    {
                        item[j + 1] = item[j];
                        j--;
                    }
                    item[j + 1] = current;
                }
            }
        }

        private void InstanceBuildings(StateManager stateManager, Dictionary<string, List<BuildingTemplate>> buildingCategories)
        {
            // Old grid children are destroyed before new items are added; Unity's Destroy takes
            // effect at the end of the frame.
            foreach (Transform go in GridPlace.gameObject.transform)
            {
                Destroy(go.gameObject);
            }

            foreach (var itemBuildingTemplateCategory in buildingCategories)
            {
                foreach (var itemBuildingTemplate in itemBuildingTemplateCategory.Value)
                {
                    var idItemObject = NGUITools.AddChild(GridPlace.gameObject, Item).GetComponent<UiReducedBuildingUpgradeIllusionItemView>();

                    idItemObject.Init(stateManager, itemBuildingTemplate, _uiBuilderView);
                    _children.Add(idItemObject);
                    GridPlace.Reposition();
                }
            }
        }

        public void RepositionIllusionsGridInAnimation()
        {
            GridPlace.Reposition();
        }

        /// <summary>
        /// Calls each item's UpdateData, which reloads labels and inventory state but keeps the
        /// existing previews.
        /// </summary>
        public void UpdateData()
        {
            if (_children != null)
            foreach (var child in _children)
            {
                child.UpdateData();
            }
        }
    }
}
