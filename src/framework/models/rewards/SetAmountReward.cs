/*
 * Reward that carries an amount set from outside. Until SetAmount is called the amount is 0.
 * Subclasses read it through GetAmount when they award.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.models.rewards
{
    public class SetAmountReward : Reward
    {
        public SetAmountReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
        }

        private int _amount;

        public virtual int GetAmount()
        {
            return _amount;
        }

        public virtual void SetAmount(int amount)
        {
            _amount = amount;
        }
    }
}
