/*
 * Fixed-amount price on a limited resource. Check compares the current amount with the Amount
 * inherited from SetAmountPrice, and Pay subtracts that Amount only when Check passes.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.prices;
using assets.framework.models.users;

namespace assets.framework.models.resources.limitedResources {
    public class LimitedResourceSetAmountPrice : SetAmountPrice {

		public LimitedResourceSetAmountPrice(RawNode rawNode, IUser user): base(rawNode, user) {}

        public override bool Check() {
		    return Resource().Amount >= Amount;
		}

		public override void Pay() {
		    // Paying an uncovered price does nothing.
		    if(Check()) {
		        Resource().Increment(-Amount);
		    }
		}

        public LimitedResource Resource(){
            return Path.PathResult.GetObject<LimitedResource>();
        }
    }
}
