/*
 * A separate base, not derived from RewardView, that holds display fields for set-amount rewards.
 * Its constructor ignores both arguments, and each field stays null unless a subclass sets it.
 */
using Assets.game.stateManager;
using assets.framework.models.rewards;

namespace Assets.game.views.rewards
{
	public class SetAmountRewardView
	{
		public SetAmountRewardView(StateManager stateManager, SetAmountReward reward)
		{
		}

		public string IconSmall { get; protected set; }
		public string IconMedium { get; protected set; }
		public string IconLarge { get; protected set; }
		public string IconStored { get; protected set; }
		public string IconAmount { get; protected set; }
		public string FlyingIcon{ get; protected set; }
		public string CollectedIcon { get; protected set; }
		public string TargetBuilding { get; protected set; }
		public string TargetResource { get; protected set; }
		public string Mesh { get; protected set; }
	}
}
