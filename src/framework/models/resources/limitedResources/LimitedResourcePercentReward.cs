/*
 * Awards a limited resource a share of its cap. The configured fraction of Maximum plus Boost is
 * added through Increment and reported in a LimitedResourceRewardResult.
 */
using assets.framework.models.paths;
using assets.framework.core.repositories;
using assets.framework.models.users;
using assets.framework.models.rewards.results;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.rewards;

namespace Assets.framework.models.resources.limitedResources
{
    public class LimitedResourcePercentReward : Reward {

        /// <summary>
        /// Fraction read from "percent", defaulting to 0.0, which makes every award zero.
        /// </summary>
        private readonly double _percent;

        public LimitedResourcePercentReward(RawNode rawNode, IUser user) : base(rawNode, user) {
            _percent = rawNode.GetDouble("percent", 0.0);
        }

        public double GetPercent(){
            return _percent;
        }

        protected override IRewardResult OnAward() {
            Path path = PinReward();
            if(path == null){
                return new RewardResult(null);
            }
            LimitedResource limitedResource = path.PathResult.GetResult<LimitedResource>();
            // The int cast truncates toward zero: Maximum 20, Boost 5 and percent 0.1 give 2.5, so
            // 2 is added.
            var awardAmount = (int) ((limitedResource.Maximum + limitedResource.Boost) * _percent);
            limitedResource.Increment(awardAmount);

            return new LimitedResourceRewardResult(Type, limitedResource, awardAmount);
        }
	}
}
