/*
 * A lazily built collection of Present models that share one PresentEvent. It exposes that event
 * so counters and other listeners can attach to present events.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.presents {
    public class Presents : LazyModels<Present> {
        public Presents(string key, RawNode descrNode, RawNode initNode, PresentEvent modelEvent, IUser user) : base(key, descrNode, initNode, modelEvent, user) {
            PresentEvent = modelEvent;
        }

        public PresentEvent PresentEvent { get; private set; }

        /// <summary>
        /// The event passed in must be a PresentEvent, or the cast throws.
        /// </summary>
        public override Present PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) {
            return new Present(key, descrNode, initNode, (PresentEvent) modelEvent, user);
        }
    }
}
