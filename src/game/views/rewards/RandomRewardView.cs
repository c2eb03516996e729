/*
 * Represents a random reward by the reward it has pinned. This view removes itself from
 * RewardsView and adds the pinned reward's view, built by type through the factory.
 */
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.models.rewards;

namespace Assets.game.views.rewards
{
	public class RandomRewardView : RewardView
	{
		public RandomRewardView(StateManager stateManager, RandomReward reward)
			: base(stateManager, reward)
		{
			RewardsView.Remove(this);

			Reward pinReward = reward.PinReward().PathResult.GetResult<Reward>();
			var view = (RewardView) FactoryManager.Instance.Build<StateManager, Reward>(typeof (RewardView), pinReward.Type, stateManager,
				pinReward);
			RewardsView.Add(view);
		}
	}
}
