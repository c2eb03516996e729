/*
 * Builds the parameter dictionary for a reward dialog from an item: an element key, a localized
 * level line and the building's localized name from builder map "0". Building items always show
 * level 1 with element suffix 0. Other items use their Value for both, so BuildingId "12" with
 * Value 3 gives "element_12_3" and level 3.
 */
using System.Collections.Generic;
using Assets.game.modelsView.buildings;
using Assets.game.models.items;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using UnityEngine;

namespace Assets.game.views
{
    public class UiRewardView : IDialogModel
    {
        private readonly Dictionary<string, object> _params;

        public UiRewardView(StateManager stateManager, Item item, Vector2 size)
        {
            _params = new Dictionary<string, object>();
            var building = stateManager.Views.BuilderMapsView["0"].BuildingsView[item.BuildingId];
            if (item.ItemType == "building")
            {
                _params["Element"] = "element_" + item.BuildingId + "_" + 0;
                _params["amount"] = Localization.Get("ui-level") + ": 1";
            }
            else
            {
                _params["Element"] = "element_" + item.BuildingId + "_" + item.Value;
                _params["amount"] = Localization.Get("ui-level") + ": " + item.Value;
            }

            _params["title"] = Localization.Get(building.Name);
        }

        public Dictionary<string, object> GetParams()
        {
            return _params;
        }
    }
}
