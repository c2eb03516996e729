/*
 * Reward result pairing the affected limited resource with an amount whose meaning depends on the
 * reward that built it.
 */
using assets.framework.models.rewards.results;

namespace assets.framework.models.resources.limitedResources {
    public class LimitedResourceRewardResult : RewardResult{
        public LimitedResourceRewardResult(string type, LimitedResource limitedResource, int amount) : base(type){
            Resource = limitedResource;
            Amount = amount;
        }

        public LimitedResource Resource { get; private set; }

        public int Amount { get; private set; }
    }
}
