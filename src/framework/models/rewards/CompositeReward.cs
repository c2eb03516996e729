/*
 * Reward made of the children listed under "items". OnAward awards every child in order and keeps
 * each result with a non-null Type. PinReward pins every child but returns no single path. The
 * protected _pinnedReward field serves subclasses that award only one child.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.collections;
using assets.framework.core.repositories;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace assets.framework.models.rewards
{
    public class CompositeReward : Reward
    {
        protected IReward _pinnedReward;

        public LazyArray<Reward> Rewards { get; private set; }

        public CompositeReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            Rewards = new LazyArray<Reward>(rawNode.GetNode("items"), user);
        }

        protected override IRewardResult OnAward()
        {
            List<IRewardResult> rewardResults = new List<IRewardResult>();
            
            foreach (var child in Rewards)
            { 
                IRewardResult rewardResult = child.Award();
                // Children that award nothing return a null Type, for example a missed
                // RandomReward or a failed requirement. Those results are dropped, so the list
                // holds only real awards.
                if (rewardResult.Type != null)
                {
                    rewardResults.Add(rewardResult);
                }
            }
            return new CompositeRewardResult(Type, rewardResults);
        }
        
        public override assets.framework.models.paths.Path PinReward()
        {
            foreach (var reward in Rewards)
            {
                reward.PinReward();
            }
            // Several children can have different paths, so no single path stands for the group.
            return null;
        }
    }
}
