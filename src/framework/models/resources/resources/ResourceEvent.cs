/*
 * Event object for resources, with one category fired whenever an amount changes.
 */
using assets.framework.core.events;

namespace assets.framework.models.resources.resources {
    public class ResourceEvent : IModelEvent {
        public readonly EventCategory changed = new EventCategory("ResourceEvent_changed");
    }
}
