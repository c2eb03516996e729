/*
 * Collection of renewable resources that creates each RenewableResource lazily through
 * PublicFactory and exposes the event object it was built with as ResourceEvent.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.time;
using assets.framework.models.users;

namespace assets.framework.models.resources.renewableResources {
    public class RenewableResources : LazyModels<RenewableResource> {
        public ResourceEvent ResourceEvent { get; private set; }

        public RenewableResources(string key, RawNode descrNode, RawNode initNode, ResourceEvent modelEvent, IUser user) : base(key, descrNode, initNode, modelEvent, user) {
            ResourceEvent = modelEvent;
        }

        public override RenewableResource PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) {
            // The event is cast to ResourceEvent, so a different event type throws
            // InvalidCastException here.
            return new RenewableResource(key, descrNode, initNode, (ResourceEvent)modelEvent, user);
        }
    }
}
