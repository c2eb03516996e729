/*
 * Describes a reward that raises a limited resource. The reward's path gives the resource, whose
 * id, current Maximum, icons and Hidden flag are copied, and the amount is drawn with the player's
 * Randoms.
 */
using Assets.game.stateManager;
using assets.framework.models.resources.limitedResources;

namespace Assets.game.views.rewards
{
	public class LimitedResourceBoostRewardView : RewardView
	{
		public LimitedResourceBoostRewardView(StateManager stateManager, LimitedResourceBoostReward reward)
			: base(stateManager, reward)
		{
			LimitedResource boostLimitedResource = reward.PinReward().PathResult.GetResult<LimitedResource>();
			ResourceId = boostLimitedResource.Id;
			Amount = reward.Amount.Number(stateManager.Player.Randoms);
			MaximumAmount = boostLimitedResource.Maximum;

			IconSmall = stateManager.Views.LimitedResourcesView[boostLimitedResource.Id].IconSmall;
			IconMedium = stateManager.Views.LimitedResourcesView[boostLimitedResource.Id].IconMedium;
			IconLarge = stateManager.Views.LimitedResourcesView[boostLimitedResource.Id].IconLarge;
			FlyingIcon = stateManager.Views.LimitedResourcesView[boostLimitedResource.Id].FlyingIcon;
			CollectedIcon = stateManager.Views.LimitedResourcesView[boostLimitedResource.Id].CollectedIcon;
			Hidden = stateManager.Views.LimitedResourcesView[boostLimitedResource.Id].Hidden;
		}

		/// <summary>
		/// The resource's Maximum as read at construction; it is set only in the constructor.
		/// </summary>
		public int MaximumAmount { get; private set; }
	}
}
