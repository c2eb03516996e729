/*
 * Awards its inner reward with a given probability. PinReward makes the roll once and caches the
 * outcome, so pinning before the award fixes both whether it hits and which path the inner reward
 * uses. OnAward uses the cached roll, then clears it, so each award rolls anew.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace assets.framework.models.rewards
{
    public class RandomReward : WrappedReward
    {
        public double Probability { get; private set; }
        
        private readonly string _randomId;
        /// <summary>
        /// Valid only while _pinned is set: it records whether the current roll hit.
        /// </summary>
        private bool _check;
        private bool _pinned;

        public RandomReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            _randomId = rawNode.GetString("random");
            Probability = rawNode.GetDouble("probability");
        }

        protected override IRewardResult OnAward()
        {
            PinReward();
            RewardResult rewardResult;
            if (_check)
            {
                rewardResult = new WrappedRewardResult(Type, InnerReward.Award());
            }
            else
            {
                // A miss returns a null Type, and CompositeReward leaves it out of its results.
                rewardResult = new RewardResult(null);
            }
            _check = false;
            _pinned = false;
            _rewardPath = null;
            return rewardResult;
        }

        public override Path PinReward()
        {
            if (_pinned)
            {
                return _rewardPath;
            }
            _pinned = true;
            Randoms _randoms = (Randoms) _user.GetChild("randoms");
            // A draw at or below Probability hits. With Probability 0.25, a draw of 0.1 awards the
            // inner reward and a draw of 0.3 does not.
            _check = _randoms[_randomId].GetDouble(true) <= Probability;
            // On a miss no path is pinned, so the inner reward is not pinned for this roll.
            _rewardPath = _check ? base.PinReward() : null;
            return _rewardPath;
        }
    }
}
