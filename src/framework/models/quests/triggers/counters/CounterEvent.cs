/*
 * The single inc category that a Counter raises for each increment.
 */
using assets.framework.core.events;

namespace Assets.framework.models.quests.triggers.counters
{
    public class CounterEvent : IModelEvent
    {
        public EventCategory inc = new EventCategory("CounterEvent_inc");
    }
}
