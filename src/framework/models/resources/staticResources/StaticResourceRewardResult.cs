/*
 * Reward result pairing a static resource with the amount its reward rolled, which may not have
 * been applied if it would have made the amount negative.
 */
using assets.framework.models.rewards.results;

namespace assets.framework.models.resources.staticResources {
    public class StaticResourceRewardResult : RewardResult{
        public StaticResourceRewardResult(string type, StaticResource staticResource, int amount) : base(type){
            Resource = staticResource;
            Amount = amount;
        }

        public StaticResource Resource { get; private set; }

        public int Amount { get; private set; }
    }
}
