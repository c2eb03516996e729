/*
 * Result of a time resource reward, holding the resource that changed and the amount that was
 * added to it.
 */
using assets.framework.core.events;
using assets.framework.models.rewards.results;

namespace Assets.framework.models.resources.timeResources
{
    public class TimeResourceRewardResult : RewardResult
    {
        public TimeResource Resource { get; private set; }
        public int Amount { get; private set; }

        public TimeResourceRewardResult(string type, TimeResource staticResource, int amount) : base(type)
        {
            Resource = staticResource;
            Amount = amount;
        }
    }
}
