/*
 * Event payload that refers to a building. The single-argument constructor leaves Template null
 * and Cell at 0.
 */
using assets.framework.core.events;

namespace Assets.framework.models.buildings {
	public class BuildingTemplateParams : IModelParams {
		public BuildingTemplateParams(Building building) {
			Building = building;
		}

		public BuildingTemplateParams(Building building, BuildingTemplate template, int cell) {
			Template = template;
			Building = building;
			Cell = cell;
		}

		public BuildingTemplate Template { get; private set; }
		public Building Building { get; private set; }
		public int Cell { get; private set; }
	}
}
