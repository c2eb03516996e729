/*
 * Result of a composite reward. It holds one result per awarded child, or a single result when one
 * child was picked.
 */
using System.Collections.Generic;

namespace assets.framework.models.rewards.results
{
    public class CompositeRewardResult : RewardResult
    {
        public IEnumerable<IRewardResult> Results { get; private set; }

        public CompositeRewardResult(string type, IEnumerable<IRewardResult> results) : base(type)
        {
            Results = results;
        }
    }
}
