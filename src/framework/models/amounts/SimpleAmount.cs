/*
 * Supplies a constant integer amount read from the "amount" key of the description node, or 0 when
 * that key is absent.
 */
using assets.framework.core.repositories;
using assets.framework.models.randoms;

namespace assets.framework.models.amounts
{
    public class SimpleAmount : Amount
    {
        public SimpleAmount(RawNode rawNode) : base(rawNode)
        {
            Amount = rawNode.GetInt("amount", 0);
        }

        public int Amount { get; private set; }

        /// <summary>
        /// Ignores the random source entirely, so every call returns the same value.
        /// </summary>
        public override int Number(Randoms randoms)
        {
            return Amount;
        }
    }
}
