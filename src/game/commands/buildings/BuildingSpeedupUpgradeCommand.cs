/*
 * Reports speeding up a building upgrade: it finds the construction that belongs to the stack's
 * template and building and sends that construction's id.
 */
using assets.framework.commands;
using assets.framework.core.events;
using assets.framework.core.models;
using Assets.framework.models.buildings;
using Assets.framework.models.map;
using System.Collections.Generic;

namespace Assets.game.commands.buildings {
	public class BuildingSpeedupUpgradeCommand : ICommand {
	  public BuildingSpeedupUpgradeCommand(CoreParams cp, IModelParams modelParams) {
	    BuildingTemplate buildingTemplate = cp.stack.Get<BuildingTemplate>();
	    Building building = cp.stack.GetSelf<Building>();

	    // This stays null if no construction matches, and building Value then throws
	    // NullReferenceException when it reads Id.
	    CurrentConstruction currentConstruction = null;

      /* FIND BUILDING CONSTRUCTION */
      BuilderMap map = ((BuilderMaps)((IModel)cp.user).GetChild("builder_maps"))["0"];
	    foreach(var constructionPair in map.CurrentConstructions){
	      CurrentConstruction current = constructionPair.Value;
	      if(current.CurrentBuildingTemplateId == buildingTemplate.Id && current.CurrentBuildingId == building.Id) {
	        currentConstruction = current;
	      }
	    }
	    /* FIND BUILDING CONSTRUCTION END */

	    Value = new Dictionary<string, object> {
	      {"construction", currentConstruction.Id}
	    };

	    GameAnalyticsManager.Instance.SendCrystalsUpdate("building_upgrade_speedup", buildingTemplate.Id);
	  }

	  public Dictionary<string, object> Value { get; private set; }
	}
}
