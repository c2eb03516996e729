/*
 * Reward result pairing a renewable resource with the amount its reward rolled, which may exceed
 * what the capped resource actually gained.
 */
using assets.framework.models.rewards.results;

namespace assets.framework.models.resources.renewableResources {
    public class RenewableResourceRewardResult : RewardResult{
        public RenewableResourceRewardResult(string type, RenewableResource renewableResource, int amount) : base(type){
            Resource = renewableResource;
            Amount = amount;
        }

        public RenewableResource Resource { get; private set; }

        public int Amount { get; private set; }
    }
}
