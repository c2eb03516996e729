/*
 * Sends the id of the CurrentConstruction taken from the stack with GetSelf as "construction" and
 * reports no analytics event.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.buildings;
using Assets.framework.models.map;
using System.Collections.Generic;

namespace Assets.game.commands.buildings {
  public class BuildingCompleteUpgradeCommand : ICommand {
    public BuildingCompleteUpgradeCommand(CoreParams cp, IModelParams modelParams) {
      CurrentConstruction currentConstruction = cp.stack.GetSelf<CurrentConstruction>();

      Value = new Dictionary<string, object> {
        {"construction", currentConstruction.Id}
      };
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
