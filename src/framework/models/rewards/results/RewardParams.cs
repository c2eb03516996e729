/*
 * Event params that carry a reward result to listeners.
 */
using assets.framework.core.events;

namespace assets.framework.models.rewards.results
{
    public class RewardParams : IModelParams
    {
        public IRewardResult RewardResult { get; private set; }
        
        public RewardParams(IRewardResult rewardResult)
        {
            RewardResult = rewardResult;
        }
    }
}
