/*
 * Event payload for changes to several buildings at once. It maps each building to the
 * BuildingParams describing its own change.
 */
using System.Collections.Generic;
using assets.framework.core.events;

namespace Assets.framework.models.buildings {
	public class BuildingsParams : IModelParams {
		public BuildingsParams(Dictionary<Building, BuildingParams> buildings) {
			Buildings = buildings;
		}

		public Dictionary<Building, BuildingParams> Buildings { get; private set; }
	}
}
