/*
 * Result that pairs a wrapper's Type with the result of its inner reward.
 */
namespace assets.framework.models.rewards.results
{
    public class WrappedRewardResult : RewardResult
    {
        public IRewardResult RewardResult { get; private set; }
        
        public WrappedRewardResult(string type, IRewardResult rewardResult) : base(type)
        {
            RewardResult = rewardResult;
        }
    }
}
