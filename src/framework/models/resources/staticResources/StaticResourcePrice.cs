/*
 * Price taken from a static resource. Check compares the amount with a cost evaluated from the
 * user's randoms, and Pay subtracts a freshly evaluated cost only when it is covered.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace assets.framework.models.resources.staticResources {
    public class StaticResourcePrice : ResourcePrice {
        public StaticResourcePrice(RawNode rawNode, IUser user): base(rawNode, user) {}

        public override bool Check() {
            var randoms = (Randoms) _user.GetChild("randoms");
            return Resource().Amount >= Amount.Number(randoms);
        }

        public override void Pay() {
            var randoms = (Randoms) _user.GetChild("randoms");
            var number = Amount.Number(randoms);
            // Because of this test an uncovered cost takes nothing, the same outcome
            // StaticResource.Increment would give on its own.
            if(Resource().Amount >= number) {
                Resource().Increment(-number);
            }
        }

        public StaticResource Resource() {
            return Path.PathResult.GetObject<StaticResource>();
        }
    }
}
