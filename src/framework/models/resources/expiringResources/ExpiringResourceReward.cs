/*
 * Awards an expiring resource: it pins the reward path, rolls the amount with the user's randoms
 * and increments the resource, which clamps at its maximum. The result reports the rolled amount,
 * not the amount actually added. Without a pinned path it returns an empty RewardResult and
 * nothing changes.
 */
using System;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.resources;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace Assets.framework.models.resources.expiringResources
{
    public class ExpiringResourceReward : ResourceReward
    {
        public ExpiringResourceReward(RawNode rawNode, IUser user)
            : base(rawNode, user)
        {
        }

        protected override IRewardResult OnAward()
        {
            var randoms = _user.GetChild("randoms") as Randoms;
            var path = PinReward();
            if (path == null)
            {
                return new RewardResult(null);
            }

            var refference = path.PathResult.GetResult<ExpiringResource>();
            var amount = Amount.Number(randoms);
            refference.Increment(amount);

            return new ExpiringResourceRewardResult(Type, refference, amount);
        }
    }
}
