/*
 * A lazily built collection of triggers keyed by id, which keeps the TriggerEvent it was created
 * with.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.quests.triggers
{
    public class Triggers : LazyModels<Trigger>
    {
        public TriggerEvent TriggerEvent;

        public Triggers(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user) : base(id, descrNode, initNode, triggerEvent, user)
        {
            TriggerEvent = triggerEvent;
        }

        public override Trigger PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
        {
            // Builds a plain Trigger directly instead of going through the factory's type lookup.
            // The event must be a TriggerEvent, or the cast throws.
            return new Trigger(key, descrNode, initNode, (TriggerEvent)modelEvent, user);
        }
    }
}
