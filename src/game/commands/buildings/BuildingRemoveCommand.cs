/*
 * Sends the removed buildings as one JSON string under "remove_data", with one entry per building
 * holding its template id and building id; no cell is included.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.buildings;
using System.Collections.Generic;
using fastJSON;

namespace Assets.game.commands.buildings {
  public class BuildingRemoveCommand : ICommand {
    public BuildingRemoveCommand(CoreParams cp, IModelParams modelParams){
      // Params of another type make "as" yield null, and the loop then throws
      // NullReferenceException.
      BuildingsParams bp = modelParams as BuildingsParams;

      List<object> dataList = new List<object>();

      foreach(var pair in bp.Buildings) {
        var item = new Dictionary<string, object> {
          {"building", pair.Value.BuildingTemplate.Id},
          {"building_id", pair.Key.Id}
        };
        dataList.Add(item);
      }

      Value = new Dictionary<string, object> {
        {"remove_data", JSON.Instance.ToJSON(dataList)}
      };
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
