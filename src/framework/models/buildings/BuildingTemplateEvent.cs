/*
 * Event root for a building template. Its Building field is the single BuildingEvent that all of
 * the template's buildings raise on.
 */
using assets.framework.core.events;
using assets.framework.models.buildings.levels;

namespace Assets.framework.models.buildings {
	public class BuildingTemplateEvent : IModelEvent {
		public BuildingEvent Building = new BuildingEvent();
		public readonly EventCategory bought = new EventCategory("building_bought");
	}
}
