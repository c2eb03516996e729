/*
 * Basic reward result. A null Type marks a reward that granted nothing.
 */
namespace assets.framework.models.rewards.results
{
    public class RewardResult : IRewardResult
    {
        public string Type { get; private set; }
        
        public RewardResult(string type)
        {
            Type = type;
        }
    }
}
