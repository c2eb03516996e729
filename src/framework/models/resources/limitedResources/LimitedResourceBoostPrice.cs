/*
 * Price paid from a limited resource's Boost instead of its amount. Check compares Boost with a
 * number drawn from the user's randoms. Pay draws a number and deducts it from Boost.
 */
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace assets.framework.models.resources.limitedResources
{
    internal class LimitedResourceBoostPrice : ResourcePrice
    {
        public LimitedResourceBoostPrice(RawNode rawNode, IUser user) : base(rawNode, user)
        {
        }

        public override bool Check()
        {
            var randoms = (Randoms) _user.GetChild("randoms");

            var number = Amount.Number(randoms);
            
            return Path.PathResult.GetObject<LimitedResource>().Boost >= number;
        }

        /// <summary>
        /// Pay rolls the amount once and deducts the same amount it checked.
        /// </summary>
        public override void Pay()
        {
            var randoms = (Randoms) _user.GetChild("randoms");
            var number = Amount.Number(randoms);
            var resource = Path.PathResult.GetObject<LimitedResource>();
            // When Boost cannot cover the drawn number, Pay changes nothing and raises no event.
            if (resource.Boost >= number)
            {
                resource.IncrementBoost(-number);
            }
        }
    }
}
