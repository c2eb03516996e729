/*
 * Flattens a composite reward. Each child reward's view is built by type through the factory, and
 * that view's RewardsView entries are copied in. The composite then removes itself from its own
 * list.
 */
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.models.rewards;

namespace Assets.game.views.rewards
{
	public class CompositeRewardView : RewardView
	{
		public CompositeRewardView(StateManager stateManager, CompositeReward reward)
			: base(stateManager, reward)
		{
			foreach (Reward childReward in reward.Rewards)
			{
				var view = (RewardView) FactoryManager.Instance.Build<StateManager, Reward>(typeof (RewardView), childReward.Type, stateManager,
					childReward);
				foreach (RewardView childView in view.RewardsView)
					RewardsView.Add(childView);
			}

			RewardsView.Remove(this);
		}
	}
}
