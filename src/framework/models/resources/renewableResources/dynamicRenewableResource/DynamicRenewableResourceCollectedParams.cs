/*
 * Event parameters carrying the amount that Collect actually moved out of a dynamic renewable
 * resource.
 */
using assets.framework.core.events;

namespace Assets.framework.models.resources.renewableResources.dynamicRenewableResource {
    public class DynamicRenewableResourceCollectedParams : IModelParams {
        public DynamicRenewableResourceCollectedParams(int amount) {
            Amount = amount;
        }

        public int Amount { get; private set; }
    }
}
