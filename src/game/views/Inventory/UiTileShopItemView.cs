/*
 * Sets up one shop tile for a cell paint in the builder. Init fills the title and description from
 * the paint's decal, writes an "amount / limit" count taken from the paint's requirement, and
 * switches the tile to its locked look when that requirement fails. Clicking the tile puts the
 * builder into paint mode with the stored paint id and closes the current dialog.
 */
using assets.framework.core.factories;
using Assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using Assets.game.views.requirements.requirementStrings;
using UnityEngine;

namespace Assets.game.views.Inventory
{
    public class UiTileShopItemView : UiBaseShopItemView
    {
        private string _paintId = string.Empty;

        public override void Init(StateManager stateManager, framework.models.buildings.BuildingTemplate buildingTemplate, UiBuilderView uiBuilderView, string paintId = "")
        {
            base.Init(stateManager, buildingTemplate, uiBuilderView, _paintId);

            // Stored after the base call, so DoOnClicked later passes this paint id to the
            // builder.
            _paintId = paintId;
            if(paintId != string.Empty)
            {
                // The title and description are replaced only when the decal view knows this id;
                // otherwise the labels keep whatever the base Init set.
                if (_uiBuilderView.BuilderMapView.CellDecalsView.Exist(paintId))
                {
                    TitleLabel.text = Localization.Get(_uiBuilderView.BuilderMapView.CellDecalsView[paintId].DecalName);
                    DescritionLabel.text = Localization.Get("ui-paint_for_builder_tiles");
                }
            }

            var requirement = _uiBuilderView.BuilderMap.CellDecals[paintId].Requirement;
            var selectRequirement = requirement.GetRequirement<SelectRequirement>() as SelectRequirement;
            // A select requirement takes priority. For it, the limit comes from the requirement
            // itself, not from the resource.
            if (selectRequirement != null)
            {
                var limittedResource = selectRequirement.Path.PathResult.GetResult<LimitedResource>();
                BuiltLabel.text = limittedResource.Amount + " / " + selectRequirement.Limit();
            }
            else
            {
                var limittedResReq = requirement.GetRequirement<LimitedResourceRequirement>() as LimitedResourceRequirement;
                if (limittedResReq != null)
                {
                    var limittedResource = limittedResReq.Path.PathResult.GetResult<LimitedResource>();
                    // The cap here is Maximum plus Boost. For example, Amount 2, Maximum 5 and
                    // Boost 1 give "2 / 6".
                    BuiltLabel.text = limittedResource.Amount + " / " + (limittedResource.Maximum + limittedResource.Boost);
                }
            } 

            if (!requirement.Check())
            {
                if (!_lockedView.activeSelf)
                    _lockedView.SetActive(true);

                var reqString =
                    (RequirementStringView)
                        FactoryManager.Instance.Build(typeof (RequirementStringView),
                            requirement.Id(), _stateManager, requirement);
                // An empty short string hides the locked view again, but the built label stays
                // visible. With a non-empty string, the lock text replaces the count.
                if (reqString.RequirementShortString != string.Empty)
                {
                    LockedLabel.text = reqString.RequirementShortString;
                    BuiltLabel.enabled = false;
                }
                else
                {
                    _lockedView.SetActive(false);
                }
                // The price is hidden whenever the requirement fails, with or without lock text.
                PriceGo.gameObject.SetActive(false);
            }
        }

        public override void DoOnClicked(bool lockToMouse = false)
        {
            // Always passes false, whatever the caller asked for.
            base.DoOnClicked(false);
            _uiBuilderView.SetPaintCellMode(true, _paintId);

            _stateManager.Display.CurrentDialog.Hide();
        }
    }
}
