/*
 * Sends the bought template's id and the target cell from the template params and reports a
 * crystals update for that template; the direct cast throws for any other params type.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.buildings;
using System.Collections.Generic;

namespace Assets.game.commands.buildings {
  public class BuildingBuyCommand : ICommand {
    public BuildingBuyCommand(CoreParams cp, IModelParams modelParams) {
      BuildingTemplateParams btp = (BuildingTemplateParams)modelParams;

      Value = new Dictionary<string, object> {
        {"building", btp.Template.Id},
        {"cell", btp.Cell}
      };

      GameAnalyticsManager.Instance.SendCrystalsUpdate("building_buy", btp.Template.Id);
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
