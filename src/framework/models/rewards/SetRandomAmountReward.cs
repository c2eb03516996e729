/*
 * Sets a random fraction of the requested amount on the inner reward. The fraction is a double
 * drawn from the named random and multiplied in, and the product is truncated toward zero. For
 * amount 10 and a draw of 0.37, the inner reward gets 3.
 */
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.users;

namespace Assets.framework.models.rewards
{
    public class SetRandomAmountReward : WrappedSetAmountReward
    {
        private string _randomId;
        
        public SetRandomAmountReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            _randomId = rawNode.GetString("random");
        }

        public override void SetAmount(int amount)
        {
            Randoms randoms = (Randoms) _user.GetChild("randoms");
            Random random = randoms[_randomId];
            double value = random.GetDouble(true);
            // The scaled value is stored only on the inner reward, so GetAmount, inherited from
            // WrappedSetAmountReward, returns the scaled amount.
            _innerReward.SetAmount((int)(amount*value));
        }
    }
}
