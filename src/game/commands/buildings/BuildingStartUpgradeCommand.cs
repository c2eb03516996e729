/*
 * Sends the template id and the id of the Building taken with GetSelf, and reports a
 * "building_upgrade_start" crystals update for the template, which the instant upgrade command
 * does not send.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.buildings;
using System.Collections.Generic;

namespace Assets.game.commands.buildings {
  public class BuildingStartUpgradeCommand : ICommand {
    public BuildingStartUpgradeCommand(CoreParams cp, IModelParams modelParams) {
      BuildingTemplate buildingTemplate = cp.stack.Get<BuildingTemplate>();
      Building building = cp.stack.GetSelf<Building>();

      Value = new Dictionary<string, object> {
        {"building", buildingTemplate.Id},
        {"building_id", building.Id}
      };

      GameAnalyticsManager.Instance.SendCrystalsUpdate("building_upgrade_start", buildingTemplate.Id);
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
