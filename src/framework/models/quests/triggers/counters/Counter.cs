/*
 * Base source of increments for counter triggers. Subclasses start and stop listening in Attach
 * and Detach and call Inc, which raises the inc event with the amount, 1 by default.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.models.users;

namespace Assets.framework.models.quests.triggers.counters
{
    public class Counter : ModelBase
    {
        protected readonly IUser _user;

        public Counter(CounterEvent counterEvent, IUser user)
        {
            CounterEvent = counterEvent;
            _user = user;
        }

        public CounterEvent CounterEvent { get; private set; }

        protected void Inc(int amount = 1)
        {
            Event.Call(CounterEvent.inc, this, new CounterParams(amount), _user);
        }

        public virtual void Attach()
        {
        }

        public virtual void Detach()
        {
        }
    }
}
