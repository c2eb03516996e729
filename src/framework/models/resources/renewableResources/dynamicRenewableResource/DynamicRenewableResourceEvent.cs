/*
 * Event categories for dynamic renewable resources, adding level changes and collections to the
 * changed category inherited from ResourceEvent.
 */
using assets.framework.core.events;
using assets.framework.models.resources.resources;

namespace assets.framework.models.resources.renewableResources.dynamicRenewableResource {
    public class DynamicRenewableResourceEvent : ResourceEvent {
        public readonly EventCategory level_changed = new EventCategory("dynamic_renewable_resource_level_changed");
        public readonly EventCategory collected = new EventCategory("dynamic_renewable_resource_collected");
    }
}
