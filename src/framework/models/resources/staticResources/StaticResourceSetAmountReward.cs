/*
 * Awards a fixed amount of a static resource. The amount comes from SetAmount, which the caller
 * sets beforehand. OnAward pins the target path through the base Reward, adds the amount to the
 * resource there, and reports the resource and amount in the result. Reward.Award clears the
 * pinned path afterwards.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace assets.framework.models.resources.staticResources
{
    public class StaticResourceSetAmountReward : SetAmountReward
    {
        public StaticResourceSetAmountReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
        }

        protected override IRewardResult OnAward()
        {
            Path path = PinReward();
            
            // With no path, the result has a null Type, and CompositeReward drops results of that
            // kind.
            if (path == null)
            {
                return new RewardResult(null);
            }
            
            StaticResource resource = path.PathResult.GetResult<StaticResource>();
            resource.Increment(GetAmount());

            return new StaticResourceRewardResult(Type, resource, GetAmount());
        }

        public StaticResource Resource()
        {
            // Pinning here caches the path in the base Reward, so a later Award adds to this same
            // resource instead of choosing again.
            Path path = PinReward();
            return path.PathResult.GetResult<StaticResource>();
        }
    }
}
