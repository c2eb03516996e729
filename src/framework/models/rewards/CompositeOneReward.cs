/*
 * Picks exactly one child by weight and awards only that child. PinReward draws a number below the
 * sum of the WeightReward children's weights, walks the children with a running total, and caches
 * both the chosen child and its path. Calls before Award return the same pick. OnAward pins if
 * needed, awards the pick, then clears both cached fields, so the next award draws again.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace assets.framework.models.rewards
{
    public class CompositeOneReward : CompositeReward
    {
        private readonly string _randomId;
        
        public CompositeOneReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            _randomId = rawNode.GetString("random");
        }

        protected override IRewardResult OnAward()
        {
            // When PinReward has already run, the earlier pick is reused and no new draw happens.
            PinReward();
            var res = _pinnedReward.Award();
            _pinnedReward = null;
            _rewardPath = null;
            return new CompositeRewardResult(Type, new [] {res});
        }

        public override assets.framework.models.paths.Path PinReward()
        {
            if (_pinnedReward != null)
            {
                return _rewardPath;
            }
            
            int sum = 0;
            Type type = typeof(WeightReward);
            var listOptions = new List<WeightReward>();
            
            foreach (var reward in Rewards)
            {
                // Only children whose exact type is WeightReward take part. Subclasses and other
                // reward types are ignored here and are never awarded.
                if (reward.GetType() != type)
                {
                    continue;
                }

                var weightReward = (WeightReward) reward;
                listOptions.Add(weightReward);
                sum += weightReward.Weight;
            }

            if (sum > 0)
            {
                Randoms _randoms = (Randoms) _user.GetChild("randoms");
                // The cursor holds the total weight of the options already passed, so each option
                // owns the range from cursor up to cursor + Weight.
                int cursor = 0;
                // The draw falls in 0..sum-1. For weights 3 and 1, values 0-2 pick the first child
                // and 3 picks the second.
                int result = _randoms[_randomId].GetInt(sum, true);
            
                foreach (var option in listOptions)
                {
                    if (result >= cursor && result < cursor + option.Weight)
                    {
                        _pinnedReward = option;
                        _rewardPath = option.PinReward();
                        return _rewardPath;
                    }

                    cursor += option.Weight;
                }
            }
            
            // Reached when the sum is 0, either because no weighted child exists or because all
            // weights are zero, or when the draw falls in no range.
            throw new Exception("CompositeOneReward не выдалась награда");
        }
    }
}
