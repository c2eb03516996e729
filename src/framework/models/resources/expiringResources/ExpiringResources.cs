/*
 * Lazy collection that builds an ExpiringResource for each key through PublicFactory. The shared
 * event is cast to ResourceEvent there, so any other IModelEvent throws InvalidCastException when
 * an item is created.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;
using assets.framework.models.resources.resources;

namespace Assets.framework.models.resources.expiringResources
{
    public class ExpiringResources : LazyModels<ExpiringResource>
    {
        public ExpiringResources(string key, RawNode descrNode, RawNode initNode, ResourceEvent modelEvent, IUser user)
            : base(key, descrNode, initNode, modelEvent, user)
        {
            ResourceEvent = modelEvent;
        }

        public ResourceEvent ResourceEvent { get; private set; }

        public override ExpiringResource PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent,
            IUser user)
        {
            return new ExpiringResource(key, descrNode, initNode, (ResourceEvent) modelEvent, user);
        }
    }
}
