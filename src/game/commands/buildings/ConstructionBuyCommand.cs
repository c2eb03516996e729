/*
 * Sends the id of the CurrentConstruction taken with GetSelf and reports a crystals update with
 * the fixed label "construction" rather than the construction's id.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.map;
using System.Collections.Generic;

namespace Assets.game.commands.buildings {
  public class ConstructionBuyCommand : ICommand {
    public ConstructionBuyCommand(CoreParams cp, IModelParams modelParams) {
      CurrentConstruction currentConstruction = cp.stack.GetSelf<CurrentConstruction>();

      Value = new Dictionary<string, object> {
        {"construction", currentConstruction.Id}
      };

      GameAnalyticsManager.Instance.SendCrystalsUpdate("construction_buy", "construction");
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
