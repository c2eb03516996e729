/*
 * Adds a rolled amount to the static resource at the reward's pinned path and reports it in a
 * StaticResourceRewardResult. Without a path, an empty result with a null type comes back.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace assets.framework.models.resources.staticResources {
    public class StaticResourceReward : ResourceReward {
        public StaticResourceReward(RawNode rawNode, IUser user): base(rawNode, user) { }

        protected override IRewardResult OnAward() {
            var randoms = _user.GetChild("randoms") as Randoms;
            var path = PinReward();

            if (path == null) {
                return new RewardResult(null);
            }

            var staticResource = path.PathResult.GetResult<StaticResource>() ;
            var amount = Amount.Number(randoms);
            // Increment drops a rolled amount that would take the resource below zero, yet the
            // result still reports that amount.
            staticResource.Increment(amount);

            return new StaticResourceRewardResult(Type, staticResource, amount);
        }
    }
}
