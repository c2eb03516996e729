/*
 * Groups the event categories that a building raises, plus the event passed to each building's
 * dynamic renewable resource.
 */
using assets.framework.core.events;
using assets.framework.models.resources.renewableResources.dynamicRenewableResource;

namespace Assets.framework.models.buildings {
	public class BuildingEvent : IModelEvent {

		/// <summary>
		/// Passed to the DynamicRenewableResource child that the Building constructor creates.
		/// </summary>
		public DynamicRenewableResourceEvent DynamicRenewableResourceEvent = new DynamicRenewableResourceEvent();

		public readonly EventCategory placed = new EventCategory("building_placed");
		public readonly EventCategory removed = new EventCategory("building_removed");
		public readonly EventCategory upgrade_instant = new EventCategory("building_upgrade_instant");
		public readonly EventCategory upgrade_accelerated = new EventCategory("building_upgrade_accelerated");
		public readonly EventCategory upgrade_started = new EventCategory("building_upgrade_started");
		public readonly EventCategory buy = new EventCategory("building_buy");
		public readonly EventCategory upgrade_completed = new EventCategory("building_upgrade_completed");
	}
}
