/*
 * Rewards time on a time resource. The amount is drawn from the base class's Amount using the
 * user's randoms. The pinned path picks the resource, which receives the amount through Increment.
 * The result reports the resource and the amount that was drawn.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace Assets.framework.models.resources.timeResources
{
    public class TimeResourceReward : ResourceReward
    {
        public TimeResourceReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
        }

        protected override IRewardResult OnAward()
        {
            Randoms randoms = _user.GetChild("randoms") as Randoms;
            
            Path path = PinReward();
            if (path == null)
            {
                return new RewardResult(null);
            }
            
            TimeResource resource = path.PathResult.GetResult<TimeResource>();
            // The amount is drawn once and then used for both the increment and the result, so the
            // two always agree.
            int amount = Amount.Number(randoms);
            resource.Increment(amount);
            return new TimeResourceRewardResult(Type, resource, amount);
        }
    }
}
