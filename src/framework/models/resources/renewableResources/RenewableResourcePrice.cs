/*
 * Price taken from a renewable resource. Check compares the recounted amount with a cost evaluated
 * from the user's randoms, and Pay subtracts a freshly evaluated cost only when it is covered.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace assets.framework.models.resources.renewableResources {
    public class RenewableResourcePrice : ResourcePrice {
        public RenewableResourcePrice(RawNode rawNode, IUser user): base(rawNode, user) {}

        public override bool Check() {
            var randoms = (Randoms) _user.GetChild("randoms");
            return Resource().Amount >= Amount.Number(randoms);
        }

        public override void Pay() {
            var randoms = (Randoms) _user.GetChild("randoms");
            var number = Amount.Number(randoms);
            if(Resource().Amount >= number) {
                // Decrementing only when the cost is covered keeps Increment from passing a
                // negative total to the model, which would throw.
                Resource().Increment(-number);
            }
        }

        public RenewableResource Resource() {
            return Path.PathResult.GetObject<RenewableResource>();
        }
    }
}
