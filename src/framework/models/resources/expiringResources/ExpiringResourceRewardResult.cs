/*
 * Records, under the reward type, which expiring resource was awarded and the rolled amount passed
 * to its Increment.
 */
using assets.framework.models.rewards.results;

namespace Assets.framework.models.resources.expiringResources
{
    public class ExpiringResourceRewardResult : RewardResult
    {
        public ExpiringResourceRewardResult(string type, ExpiringResource limitedResource, int amount) : base(type)
        {
            Resource = limitedResource;
            Amount = amount;
        }

        public ExpiringResource Resource { get; private set; }
        public int Amount { get; private set; }
    }
}
