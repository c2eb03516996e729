/*
 * Wraps an amount-based reward built from the "reward" node and forwards award, pinning and both
 * amount accessors to it. Through chains of wrappers, amounts are therefore stored on the
 * innermost reward.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace Assets.framework.models.rewards
{
    public abstract class WrappedSetAmountReward : SetAmountReward
    {
        protected SetAmountReward _innerReward;

        protected WrappedSetAmountReward(RawNode rawNode, IUser user)  : base(rawNode, user)
        {
            _innerReward = FactoryManager.Instance.Build<SetAmountReward>(rawNode.GetNode("reward"), user);
        }

        protected override IRewardResult OnAward()
        {
            // The inner result is returned as is, with no wrapper of its own.
            return _innerReward.Award();
        }
        
        public override Path PinReward()
        {
            return _innerReward.PinReward();
        }

        public override int GetAmount()
        {
            return _innerReward.GetAmount();
        }

        public override void SetAmount(int amount)
        {
            _innerReward.SetAmount(amount);
        }
    }
}
