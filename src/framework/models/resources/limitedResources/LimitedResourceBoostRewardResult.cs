/*
 * Records, under the reward type, which limited resource got the boost and the rolled amount
 * passed to IncrementBoost, even when that call changed nothing.
 */
using assets.framework.models.resources.limitedResources;
using assets.framework.models.rewards.results;

namespace Assets.framework.models.resources.limitedResources
{
    public class LimitedResourceBoostRewardResult : RewardResult
    {
        public LimitedResourceBoostRewardResult(string type, LimitedResource limitedResource, int amount) : base(type)
        {
            Resource = limitedResource;
            Amount = amount;
        }

        public LimitedResource Resource { get; private set; }
        public int Amount { get; private set; }
    }
}
