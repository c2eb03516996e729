/*
 * Sets the amount of an expiring-resource reward by drawing a number from the reward's amount with
 * the player's Randoms.
 */
using Assets.game.stateManager;
using Assets.framework.models.resources.expiringResources;

namespace Assets.game.views.rewards
{
	public class ExpiringResourcesRewardView : RewardView
	{
		public ExpiringResourcesRewardView(StateManager stateManager, ExpiringResourceReward reward)
			: base(stateManager, reward)
		{
			Amount = reward.Amount.Number(stateManager.Player.Randoms);
		}
	}
}
