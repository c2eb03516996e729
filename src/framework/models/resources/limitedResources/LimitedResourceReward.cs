/*
 * Adds a rolled amount to the limited resource at the reward's pinned path and reports the
 * resource along with the rolled amount.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using System;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.core.factories;
using assets.framework.models.amounts;
using assets.framework.core.models;
using assets.framework.models.resources.resources;
using assets.framework.models.rewards.results;

namespace assets.framework.models.resources.limitedResources {
    public class LimitedResourceReward : ResourceReward {

        public LimitedResourceReward(RawNode rawNode, IUser user): base(rawNode, user) {}

        protected override IRewardResult OnAward() {
            var randoms = _user.GetChild("randoms") as Randoms;
            Path path = PinReward();

            // With no pinned path the resource is left alone, and an empty result with a null type
            // is returned.
            if (path == null)
            {
                return new RewardResult(null);
            }

            var limitedResource = path.PathResult.GetResult<LimitedResource>() ;
            // Amount is evaluated once, so the value added and the value reported are the same.
            var amount = Amount.Number(randoms);
            limitedResource.Increment(amount);

            return new LimitedResourceRewardResult(Type, limitedResource, amount);
        }
	}
}
