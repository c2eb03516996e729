/*
 * Event parameters with a resource's amount before and after a change; counters use the difference
 * between the two.
 */
using assets.framework.core.events;

namespace assets.framework.models.resources.resources {
    public class ResourcesParams : IModelParams {
        public ResourcesParams(int oldAmount, int amount) {
            OldAmount = oldAmount;
            Amount = amount;
        }

        public int OldAmount { get; private set; }

        public int Amount { get; private set; }
    }
}
