/*
 * Gates an inner reward behind a requirement built from the "requirement" node. The requirement is
 * checked at award time, not when the reward is pinned. RequirementReward returns the inner result
 * without a wrapper. RequirementSetAmountReward does the same for amount-based inner rewards, so
 * SetAmount still reaches the inner reward.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.rewards.results;
using assets.framework.models.users;
using Assets.framework.models.rewards;

namespace assets.framework.models.rewards
{
    public class RequirementReward : WrappedReward
    {
        public IRequirement Requirement { get; private set; }
        
        public RequirementReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            Requirement = FactoryManager.Instance.Build<Requirement>(rawNode.GetNode("requirement"), _user);
        }

        protected override IRewardResult OnAward()
        {
            // PinReward from WrappedReward pins the inner reward whether or not this check later
            // passes.
            if (Requirement.Check())
            {
                return InnerReward.Award();
            }
            return new RewardResult(null);
        }
    }

    /// <summary>
    /// Amount-based variant of RequirementReward. Amounts set on it pass to the inner reward
    /// through WrappedSetAmountReward.
    /// </summary>
    public class RequirementSetAmountReward : WrappedSetAmountReward
    {
        public IRequirement Requirement { get; private set; }
        
        public RequirementSetAmountReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            Requirement = FactoryManager.Instance.Build<Requirement>(rawNode.GetNode("requirement"), _user);
        }

        protected override IRewardResult OnAward()
        {
            if (Requirement.Check())
            {
                return _innerReward.Award();
            }
            return new RewardResult(null);
        }
    }
}
