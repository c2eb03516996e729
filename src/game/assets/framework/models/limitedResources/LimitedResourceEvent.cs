/*
 * Event object for limited resources, adding a boost-change category to the changed category
 * inherited from ResourceEvent.
 */
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace game.assets.framework.models.limitedResources {
    public class LimitedResourceEvent : ResourceEvent {
        public readonly EventCategory boostChanged = new EventCategory("limited_resource_boost_changed");
    }
}
