/*
 * Collection of limited resources that builds each LimitedResource lazily through PublicFactory
 * and exposes the event object shared with them as ResourceEvent.
 */
using System;
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;
using game.assets.framework.models.limitedResources;
using assets.framework.models.resources.resources;

namespace assets.framework.models.resources.limitedResources
{
    public class LimitedResources : LazyModels<LimitedResource> {
        public ResourceEvent ResourceEvent { get; private set; }

        public LimitedResources(String key, RawNode descrNode, RawNode initNode, LimitedResourceEvent modelEvent, IUser user) : base(key, descrNode, initNode, modelEvent, user) {
            ResourceEvent = modelEvent;
        }

        /// <summary>
        /// The cast to LimitedResourceEvent throws InvalidCastException if the event handed in is
        /// any other IModelEvent type.
        /// </summary>
        public override LimitedResource PublicFactory(String key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) {
            return new LimitedResource(key, descrNode, initNode, (LimitedResourceEvent)modelEvent, user);
        }
    }
}
