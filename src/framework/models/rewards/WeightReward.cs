/*
 * Weighted option for CompositeOneReward. It reads "weight" and, when awarded, wraps the inner
 * reward's result under its own Type.
 */
using assets.framework.core.repositories;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace assets.framework.models.rewards
{
    public class WeightReward : WrappedReward
    {
        public int Weight { get; private set; }

        public WeightReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            // Only the weights of sibling options matter. Weight 0 gives the option an empty
            // range, so it is never picked.
            Weight = rawNode.GetInt("weight");
        }

        protected override IRewardResult OnAward()
        {
            return new WrappedRewardResult(Type, InnerReward.Award());
        }
    }
}
