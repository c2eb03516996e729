/*
 * Collection of static resources, built lazily by the LazyModels base through PublicFactory. Every
 * child receives the shared ResourceEvent, which the collection also keeps for its own listeners.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace assets.framework.models.resources.staticResources
{
    public class StaticResources : LazyModels<StaticResource>
    {
        public ResourceEvent ResourceEvent { get; private set; }

        public StaticResources(string key, RawNode descrNode, RawNode initNode, ResourceEvent modelEvent, IUser user)
            : base(key, descrNode, initNode, modelEvent, user)
        {
            ResourceEvent = modelEvent;
        }

        public override StaticResource PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
        {
            // The cast requires the event passed in to be a ResourceEvent and throws
            // InvalidCastException for any other IModelEvent.
            return new StaticResource(key, descrNode, initNode, (ResourceEvent) modelEvent, user);
        }
    }
}
