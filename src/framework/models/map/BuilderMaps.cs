/*
 * A lazily built, keyed collection of BuilderMap models that all share one BuilderMapEvent. It
 * exposes that event so callers can attach to the maps' events.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.map {
    public class BuilderMaps : LazyModels<BuilderMap> {
        public BuilderMaps(string key, RawNode descrNode, RawNode initNode, BuilderMapEvent modelEvent, IUser user) : base(key, descrNode, initNode, modelEvent, user) {
            BuilderMapEvent = modelEvent;
        }

        public BuilderMapEvent BuilderMapEvent { get; private set; }

        /// <summary>
        /// Creates each map on demand. The event passed in must be a BuilderMapEvent, or the cast
        /// throws.
        /// </summary>
        public override BuilderMap PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) {
            return new BuilderMap(key, descrNode, initNode, (BuilderMapEvent) modelEvent, user);
        }
    }
}
