/*
 * Describes an amount of a limited resource. The reward's path yields the resource, and the amount
 * is drawn with the player's Randoms. The id, icons, store captions, shop prefab and Hidden flag
 * are copied from the resource's view.
 */
using Assets.game.stateManager;
using assets.framework.models.resources.limitedResources;

namespace Assets.game.views.rewards
{
	public class LimitedResourceRewardView : RewardView
	{
		public LimitedResourceRewardView(StateManager stateManager, LimitedResourceReward reward)
			: base(stateManager, reward)
		{
			LimitedResource itemLimitedResource = reward.PinReward().PathResult.GetResult<LimitedResource>();
            ResourceId = itemLimitedResource.Id;
            Amount = reward.Amount.Number(stateManager.Player.Randoms);
			// Unlike the percent reward, this maximum leaves out Boost.
			MaximumAmount = itemLimitedResource.Maximum;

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
        /// Set only in the constructor, so it holds the resource's Maximum at that moment.
        /// </summary>
        public int MaximumAmount { get; private set; }
	}
}
