/*
 * Adds a rolled amount to the renewable resource at the reward's pinned path and reports it in a
 * RenewableResourceRewardResult. Without a path, an empty result with a null type is returned.
 */
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.users;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.rewards.results;

namespace assets.framework.models.resources.renewableResources {
    public class RenewableResourceReward : ResourceReward {

        public RenewableResourceReward(RawNode rawNode, IUser user): base(rawNode, user) {}

        protected override IRewardResult OnAward() {
            var randoms = _user.GetChild("randoms") as Randoms;
            var path = PinReward(); 
            if(path == null) {
                return new RewardResult(null);
            }

            var renewableResource = path.PathResult.GetResult<RenewableResource> ();
            var amount = Amount.Number(randoms);

            // The model caps the stored value at Maximum, so the actual gain can be smaller than
            // the reported amount.
            renewableResource.Increment(amount);

            return new RenewableResourceRewardResult(Type, renewableResource, amount);
        }
    }
}
