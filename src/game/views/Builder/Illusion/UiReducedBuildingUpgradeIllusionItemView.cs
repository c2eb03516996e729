/*
 * Drives one entry of the illusion building menu for a single building template. Init stores the
 * context and calls LoadData, which counts the template's buildings that have no cells as
 * inventory, prepares the locked label and creates a scaled level-zero preview under
 * BuildingPlacer once. GetAmountDescr builds the placed / maximum text from the template's
 * requirement and caches both numbers for IsMaxPlaced. OnItemClick does one of three things: it
 * reports a failed limit, places an inventory building through the builder view's map, or asks the
 * builder view to create a new object from the template once no other building is under
 * construction. The hover handlers toggle the highlight and the locked label.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.factories;
using Assets.framework.models.buildings;
using assets.framework.models.requirement;
using Assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using Assets.AssetLib;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Dialogs;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.buildings.levels;
using Assets.game.modelsView.content;
using Assets.game.views.requirements.requirementStrings;
using UnityEngine;

namespace Assets.game.views.Builder.Illusion
{
    public class UiReducedBuildingUpgradeIllusionItemView : MonoBehaviour
    {
        public UISprite HoverSprite;
        public UILabel InstalledLabel;
        public UILabel LockedLabel;
        public GameObject BuildingPlacer;
        private BuildingTemplate _buildingTemplate;
        private UiBuilderView _uiBuilderView;
        private StateManager _stateManager;
        /// <summary>
        /// True when at least one of the template's buildings has no cells and the template view
        /// names an IllusionFor target; such entries never show the locked label.
        /// </summary>
        private bool _isInventory;
        /// <summary>
        /// Buildings counted as inventory; this number is subtracted from the resource amount so
        /// the menu counts only placed buildings.
        /// </summary>
        private int _inventoryAmount;
        /// <summary>
        /// Set by GetAmountDescr, together with _currAmount, and read by IsMaxPlaced.
        /// </summary>
        private int _maxAmount;
        private int _currAmount;
        /// <summary>
        /// The menu preview, created once and kept across UpdateData calls.
        /// </summary>
        private GameObject _buildinGameObject;

        public void Init(StateManager stateManager, BuildingTemplate buildingTemplate, UiBuilderView uiBuilderView)
        {
            _buildingTemplate = buildingTemplate;
            _stateManager = stateManager;
            _uiBuilderView = uiBuilderView;
            LoadData();
        }

        private void LoadData()
        {
            // Reset before GetInventoryAmount recomputes it, so an entry whose inventory was used
            // up returns to the normal locked or unlocked state on refresh.
            _isInventory = false;
            LockedLabel.gameObject.SetActive(false);
            _inventoryAmount = GetInventoryAmount();
            BuildingView templateView = _stateManager.Views.BuilderMapsView["0"].BuildingsView[_buildingTemplate.Id];
            var idTemplateLvlZero = templateView.LevelsView["0"];
            InstalledLabel.enabled = false;
            // The short requirement text is set only when the requirement fails and nothing is
            // waiting in inventory; the label itself stays hidden until a hover handler activates
            // it.
            if (!_buildingTemplate.Requirement.Check() && !_isInventory)
            {
                RequirementStringView requirementStringView =
                    (RequirementStringView)
                    FactoryManager.Instance.Build<StateManager, IRequirement>(typeof(RequirementStringView),
                        _buildingTemplate.Requirement.Id(), _stateManager, _buildingTemplate.Requirement);
                // An empty short string leaves the label's existing text in place.
                if (requirementStringView.RequirementShortString != string.Empty)
                {
                    LockedLabel.text = requirementStringView.RequirementShortString;
                }
            }

            // The guard keeps repeated LoadData calls from stacking previews.
            if (_buildinGameObject == null)
            {
                _buildinGameObject = _stateManager.Display.AddChild(BuildingPlacer, idTemplateLvlZero.Content);
                _buildinGameObject.GetComponent<UiBuildingView>().IllusionMenuPrepare();
                // Ids containing food are checked first, so an id that contains both words gets
                // the food scale and offset.
                if (_buildingTemplate.Id.Contains("food"))
                {
                    _buildinGameObject.transform.localScale = new Vector3(0.6f, 0.6f);
                    _buildinGameObject.transform.localPosition = new Vector3(0, -13f);
                }
                else if (_buildingTemplate.Id.Contains("gold"))
                {
                    _buildinGameObject.transform.localPosition = new Vector3(0, -6.5f);
                    _buildinGameObject.transform.localScale = new Vector3(0.65f, 0.65f);
                }
            }
        }

        /// <summary>
        /// Checks three requirement kinds in a fixed order and uses the first one found: a
        /// SelectRequirement's Limit, then Maximum plus Boost for the resource of a
        /// LimitedResourceNotMaximumRequirement, then the same for a LimitedResourceRequirement.
        /// For example, Amount 5 with two inventory buildings, Maximum 4 and Boost 1 gives "3 / 5".
        /// If none is found, it returns an empty string and both cached values stay 0.
        /// </summary>
        public string GetAmountDescr()
        {
            _maxAmount = 0;
            _currAmount = 0;
           SelectRequirement itemSelectRequirement =_buildingTemplate.Requirement.GetRequirement<SelectRequirement>() as SelectRequirement;
            if (itemSelectRequirement != null)
            {
                LimitedResource limitedResourceSelect = itemSelectRequirement.Path.PathResult.GetResult<LimitedResource>();
                _maxAmount = itemSelectRequirement.Limit();
                _currAmount = limitedResourceSelect.Amount - _inventoryAmount;
                return _currAmount + " / " + _maxAmount;
            }

            LimitedResourceNotMaximumRequirement itemLimitedResourceNotMax =_buildingTemplate.Requirement.GetRequirement<LimitedResourceNotMaximumRequirement>() as LimitedResourceNotMaximumRequirement;
            if (itemLimitedResourceNotMax != null)
            {
                LimitedResource limitedResource = itemLimitedResourceNotMax.Path.PathResult.GetResult<LimitedResource>();
                _maxAmount = limitedResource.Maximum + limitedResource.Boost;
                _currAmount = limitedResource.Amount - _inventoryAmount;
                return _currAmount + " / " + _maxAmount;
            }

            LimitedResourceRequirement itemLimitedResource =_buildingTemplate.Requirement.GetRequirement<LimitedResourceRequirement>() as LimitedResourceRequirement;
            if (itemLimitedResource != null)
            {
                LimitedResource limitedResource = itemLimitedResource.Path.PathResult.GetResult<LimitedResource>();
                _maxAmount = limitedResource.Maximum + limitedResource.Boost;
                _currAmount = limitedResource.Amount - _inventoryAmount;
                return _currAmount + " / " + _maxAmount;
            }
            return string.Empty;
        }

        /// <summary>
        /// Compares the values cached by the last GetAmountDescr call, so it is true when no
        /// matching requirement was found (0 == 0) and also before GetAmountDescr has run.
        /// </summary>
        public bool IsMaxPlaced()
        {
            return _currAmount == _maxAmount;
        }

        /// <summary>
        /// Counts the template's buildings with zero cells only when the template view has a
        /// non-empty IllusionFor; otherwise the count is 0 and _isInventory is left as it was.
        /// </summary>
        private int GetInventoryAmount()
        {
            int inventoryCount = 0;
            BuildingView templateView = _uiBuilderView.BuilderMapView.BuildingsView[_buildingTemplate.Id];
            foreach (var building in _buildingTemplate.GetCollection())
            {
                Building itemBuilding = (Building)building.Value;
                if (itemBuilding.Cells.Count == 0 && !String.IsNullOrEmpty(templateView.IllusionFor))
                {
                    _isInventory = true;
                    inventoryCount++;
                }
            }
            return inventoryCount;
        }

        public void UpdateData()
        {
            LoadData();
        }

        /// <summary>
        /// A failed LimitedResourceRequirement only shows a red HUD message. Otherwise, if
        /// inventory is available, a stored building is placed on the map; if not, a passing
        /// requirement creates a new building object and a failing one does nothing.
        /// </summary>
        public void OnItemClick()
        {
            LimitedResourceRequirement requirement =_buildingTemplate.Requirement.GetRequirement<LimitedResourceRequirement>() as LimitedResourceRequirement;
            if (requirement != null && !requirement.Check())
            {
                var hudText = new UiHUDText(_stateManager, _stateManager.Display.CurrentScreen.gameObject);

                hudText.SetSpeed(1);
                hudText.ShowHUDText(Localization.Get("ui-exceed_maximum_level_defence"), Color.red,
                    new Vector3(100, 300), string.Empty, 0, 75, FontType.Totemrush);
            }
            else
            {
                if (_isInventory)
                {
                    Building building = null;
                    // The loop does not stop at the first match, so the building placed is the
                    // last zero-cell building in collection order.
                    foreach (var curr in _buildingTemplate.GetCollection())
                    {
                        if (((Building)curr.Value).Cells.Count == 0)
                        {
                            building = (Building) curr.Value;
                        }
                    }

                    BuildingView templateView = _uiBuilderView.BuilderMapView.BuildingsView[_buildingTemplate.Id];
                    var idTemplateLvlZero = templateView.LevelsView["0"];

                    ContentView content = _stateManager.Views.ContentsView[idTemplateLvlZero.Content];

                    var assetObject = Assets.AssetLib.AssetManager.LoadAsset(content.Prefab, content.Path, content.Extension, content.Source,
                        typeof (GameObject), (obj) => { return; }) as GameObject;
                    var newItemObject = NGUITools.AddChild(_uiBuilderView.DragObjectPlace, assetObject);
                    var uiBuildingView = newItemObject.GetComponent<UiBuildingView>();
                    // The view is registered under its building before Init, whose parameters
                    // include this same Buildings dictionary.
                    _uiBuilderView.Buildings[building] = uiBuildingView;
                    uiBuildingView.Init(_stateManager, new Dictionary<string, object>
                    {
                        {"buildingTemplate", _buildingTemplate},
                        {"building", building},
                        {"buildingView", templateView},
                        {"dragObjectPlace", _uiBuilderView.DragObjectPlace},
                        {"cells", _uiBuilderView.Cells},
                        {"resourceViews", _uiBuilderView.ResourceViews},
                        {"buildings", _uiBuilderView.Buildings},
                        {"uiBuilderView", _uiBuilderView}
                    });

                    // Inventory mode stays on while a free cell is assigned, the press is
                    // simulated and the map places the object; it is switched off before dragging
                    // is enabled.
                    uiBuildingView.SetDrag(true);
                    uiBuildingView.SetInventoryMode(true);
                    AssignValidCellId(uiBuildingView);
                    uiBuildingView.OnPressItem(null, false);

                    _uiBuilderView.BuilderMap.Place(new List<BuildingObjectView>() { uiBuildingView.ObjectView });

                    uiBuildingView.SetInventoryMode(false);
                    uiBuildingView.EnableDrag();
                }
                else
                {
                    if (_buildingTemplate.Requirement.Check())
                    {
                        // Scans every template on map "0". The first building found under
                        // construction stops the click with a skip dialog, and a confirmed dialog
                        // calls OnItemClick again, which rescans from the start. A building that
                        // is almost completed is completed at once, and the break leaves only that
                        // template's inner loop, so scanning continues with the next template.
                        foreach (var itemBuildingTemplate in _stateManager.Player.BuilderMaps["0"].Buildings)
                        {
                            foreach (var itemBuilding in itemBuildingTemplate.Value.GetCollection())
                            {
                                var building = (Building)itemBuilding.Value;
                                if (building.CheckIsUnderConstruction())
                                {
                                    _stateManager.Display.CurrentShopView.Hide();
                                    var confirmSpeedForCrystals = new UiConfirmSpeedForCrystals(_stateManager, _uiBuilderView, building, _buildingTemplate, itemBuildingTemplate.Value);
                                    var dialog = _stateManager.Display.ShowDialog("UiSkipRequirement",
                                        new Dictionary<string, object> { { "dialogModel", confirmSpeedForCrystals } });
                                    dialog.OnConfirmed = (isConfirmed) =>
                                    {
                                        if (isConfirmed)
                                        {
                                            OnItemClick();
                                        }
                                    };
                                    return;
                                }
                                if (building.CheckAlmostCompleted())
                                {
                                    building.Complete();
                                    break;
                                }
                            }
                        }
                        // Reached only when no building on the map was found under construction.
                        _uiBuilderView.CreateBuildingTemplateObject(_buildingTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first cell index that is not busy and for which the view reports its cells
        /// free, and writes it to ValidCellId, CurrentCellId and the object's CellId; if no cell
        /// qualifies, these stay unchanged.
        /// </summary>
        private void AssignValidCellId(UiBuildingView view)
        {
            int index = 0;
            foreach (var cell in _uiBuilderView.Cells)
            {
                if (!cell.IsBusy && view.CheckCellsIsFree(index))
                {
                    view.ValidCellId = index;
                    view.CurrentCellId = index;
                    view.ObjectView.CellId = index;
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// The hover highlight appears for every entry, but the locked label appears only when the
        /// requirement fails and nothing is in inventory.
        /// </summary>
        public void OnHoverOver()
        {
            HoverSprite.gameObject.SetActive(true);
            if (!_buildingTemplate.Requirement.Check() && !_isInventory)
            {
                LockedLabel.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// The Locked variants change only the label and leave HoverSprite as it is.
        /// </summary>
        public void OnHoverOverLocked()
        {
            if (!_buildingTemplate.Requirement.Check() && !_isInventory)
            {
                LockedLabel.gameObject.SetActive(true);
            }
        }
        public void OnHoverOut()
        {
            HoverSprite.gameObject.SetActive(false);
            if (!_buildingTemplate.Requirement.Check() && !_isInventory)
            {
                LockedLabel.gameObject.SetActive(false);
            }
        }
        public void OnHoverOutLocked()
        {
            if (!_buildingTemplate.Requirement.Check() && !_isInventory)
            {
                LockedLabel.gameObject.SetActive(false);
            }
        }
    }
}
