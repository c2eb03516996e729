/*
 * Carries the amount of one counter increment to inc subscribers.
 */
using assets.framework.core.events;

namespace Assets.framework.models.quests.triggers.counters
{
    public class CounterParams : IModelParams
    {
        public CounterParams(int amount)
        {
            Amount = amount;
        }

        public int Amount { get; private set; }
    }
}
