/*
 * Charges a price in a static resource. The base price supplies Amount and a Path. Check compares
 * the resource's stored amount with Amount, and Pay subtracts Amount only when Check passes, so a
 * payment the player cannot afford changes nothing.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.prices;
using assets.framework.models.users;

namespace assets.framework.models.resources.staticResources
{
    public class StaticResourceSetAmountPrice : SetAmountPrice
    {
        public StaticResourceSetAmountPrice(RawNode rawNode, IUser user) : base(rawNode, user)
        {
        }

        public override bool Check()
        {
            // An equal amount is enough: holding 5 against a price of 5 passes, and Pay then
            // leaves 0.
            return Resource().Amount >= Amount;
        }
        
        public override void Pay()
        {
            if (Check())
            {
                Resource().Increment(-Amount);
            }
        }

        public StaticResource Resource()
        {
            return Path.PathResult.GetObject<StaticResource>();
        }
    }
}
