/*
 * Price taken from a limited resource. Check tests the amount against a cost evaluated with the
 * user's randoms, and Pay subtracts that cost only when it is covered.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace assets.framework.models.resources.limitedResources {
    public class LimitedResourcePrice : ResourcePrice {

		public LimitedResourcePrice(RawNode rawNode, IUser user): base(rawNode, user) {}

        public override bool Check() {
		    var randoms = (Randoms) _user.GetChild("randoms");
		    return Resource().Amount >= Amount.Number(randoms);
		}

		public override void Pay() {
		    var randoms = (Randoms) _user.GetChild("randoms");
		    // Pay evaluates the cost afresh; when the resource can't cover it, nothing is taken.
		    var cost = Amount.Number(randoms);
		    if(Resource().Amount >= cost) {
		        Resource().Increment(-cost);
		    }
		}

        public LimitedResource Resource() {
            return Path.PathResult.GetObject<LimitedResource>();
        }
    }
}
