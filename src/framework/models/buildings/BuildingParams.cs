/*
 * Event payload for building changes, carrying the cells plus the levels before and after. The
 * template is optional and defaults to null.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.models.buildings.levels;

namespace Assets.framework.models.buildings {
	public class BuildingParams : IModelParams {
		public BuildingParams(IList<int> cells, Level oldLevel, Level level, BuildingTemplate buildingTemplate = null) {
			Cells = cells;
			OldLevel = oldLevel;
			Level = level;
			BuildingTemplate = buildingTemplate;
		}

		public IList<int> Cells { get; private set; }
		public Level OldLevel { get; private set; }
		public Level Level { get; private set; }
		public BuildingTemplate BuildingTemplate { get; private set; }
	}
}
