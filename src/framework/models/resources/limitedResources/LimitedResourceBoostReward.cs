/*
 * Awards Boost to a limited resource: it pins the reward path, rolls the amount with the user's
 * randoms and adds it through IncrementBoost, which ignores a roll that would leave Boost
 * negative. Without a pinned path it returns an empty RewardResult.
 */
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.rewards.results;
using assets.framework.models.users;
using assets.framework.models.resources.resources;
using Assets.framework.models.resources.limitedResources;

namespace assets.framework.models.resources.limitedResources
{
    public class LimitedResourceBoostReward : ResourceReward
    {
        public LimitedResourceBoostReward(RawNode rawNode, IUser user)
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

            var refference = path.PathResult.GetResult<LimitedResource>();
            var amount = Amount.Number(randoms);
            refference.IncrementBoost(amount);

            return new LimitedResourceBoostRewardResult(Type, refference, amount);
        }
    }
}
