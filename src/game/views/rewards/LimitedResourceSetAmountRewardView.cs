/*
 * Fills the display fields of a set-amount reward for a limited resource. It copies the icons,
 * target building, target resource and mesh from the resource's view, and it extends
 * SetAmountRewardView rather than RewardView.
 */
using Assets.game.stateManager;
using Assets.game.views.rewards;
using assets.framework.models.resources.limitedResources;

namespace Assets.game.views.rewards
{
	public class LimitedResourceSetAmountRewardView : SetAmountRewardView
	{
		public LimitedResourceSetAmountRewardView(StateManager stateManager, LimitedResourceSetAmountReward reward)
			: base(stateManager, reward)
		{
			var resource = stateManager.Views.LimitedResourcesView[reward.Resource().Id];
			IconSmall = resource.IconSmall;
			IconMedium = resource.IconMedium;
			IconLarge = resource.IconLarge;
			IconStored = resource.IconStored;
			IconAmount = resource.IconAmount;
			FlyingIcon = resource.FlyingIcon;
			CollectedIcon = resource.CollectedIcon;
			TargetBuilding = resource.TargetBuilding;
			TargetResource = resource.TargetResource;
			Mesh = resource.Mesh;
		}
	}
}
