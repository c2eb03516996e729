/*
 * Price on a time resource. Paying resets the timestamp to 0, so the resource counts as expired,
 * and the next Increment restarts from the current time.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.prices;
using assets.framework.models.time;
using assets.framework.models.users;

namespace Assets.framework.models.resources.timeResources
{
    public class TimeResourcePrice : Price
    {
        public TimeResourcePrice(RawNode rawNode, IUser user) : base(rawNode, user)
        {
        }

        public override void Pay()
        {
            Resource().Set(0);
        }

        public TimeResource Resource()
        {
            // The target comes from the Path supplied by the base Price.
            return Path.PathResult.GetObject<TimeResource>();
        }
    }
}
