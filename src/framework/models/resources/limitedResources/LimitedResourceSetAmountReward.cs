/*
 * Adds a set amount to a limited resource and reports how much of that amount did not end up in
 * the resource.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace assets.framework.models.resources.limitedResources {
    public class LimitedResourceSetAmountReward : SetAmountReward {

		public LimitedResourceSetAmountReward(RawNode rawNode, IUser user): base(rawNode, user) {}

	    protected override IRewardResult OnAward() {
	        Path path = PinReward();
            if(path == null){
                return new RewardResult(null);
            }

            var limitedResource = path.PathResult.GetResult<LimitedResource>();
	        int oldAmount = limitedResource.Amount;
            limitedResource.Increment(GetAmount());

		    // The reported value is old + requested − new. Old 5, request 3 and new 8 give 0; if
		    // the resource only reached 6, the result is 2.
		    return new LimitedResourceRewardResult(Type, limitedResource, oldAmount + GetAmount() - limitedResource.Amount);
		}

        public LimitedResource Resource() {
            Path path = PinReward();
            return path.PathResult.GetResult<LimitedResource> ();
        }
	}
}
