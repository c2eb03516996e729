/*
 * Describes a reward worth a percentage of a limited resource's capacity. It copies the resource's
 * id, icons, store captions, shop prefab and Hidden flag from the resource's view.
 */
using Assets.game.stateManager;
using assets.framework.models.resources.limitedResources;
using Assets.framework.models.resources.limitedResources;

namespace Assets.game.views.rewards
{
	public class LimitedResourcePercentRewardView : RewardView
	{
		public LimitedResourcePercentRewardView(StateManager stateManager, LimitedResourcePercentReward reward)
			: base(stateManager, reward)
		{
			LimitedResource itemLimitedResource = reward.PinReward().PathResult.GetResult<LimitedResource>();
            ResourceId = itemLimitedResource.Id;
            // Capacity is Maximum plus Boost, and the int cast truncates the product; if
            // GetPercent returns 0.25, Maximum 100 and Boost 20 give 30, and 0.33 gives 39.
            Amount = (int)((itemLimitedResource.Maximum + itemLimitedResource.Boost) * reward.GetPercent());
			MaximumAmount = itemLimitedResource.Maximum + itemLimitedResource.Boost;

			IconSmall = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].IconSmall;
			IconMedium = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].IconMedium;
			IconLarge = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].IconLarge;
			FlyingIcon = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].FlyingIcon;
			CollectedIcon = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].CollectedIcon;
			StoreCaptionText = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].StoreCaptionText;
			StoreCaptionDescription = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].StoreCaptionDescription;
			StoreCaptionIcon = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].StoreCaptionIcon;
		    Hidden = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].Hidden;
		    ShopPrefab = stateManager.Views.LimitedResourcesView[itemLimitedResource.Id].ShopPrefab;
		}

		/// <summary>
		/// The same capacity, Maximum plus Boost, that the amount was taken from.
		/// </summary>
		public int MaximumAmount { get; private set; }
	}
}
