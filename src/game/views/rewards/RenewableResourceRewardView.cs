/*
 * Describes a renewable-resource reward. The amount is drawn with the player's Randoms, and the
 * icons, shop prefab and Hidden flag come from the view of the resource the reward's path points
 * to; ResourceId is left unset.
 */
using Assets.game.stateManager;
using assets.framework.models.resources.renewableResources;

namespace Assets.game.views.rewards
{
	public class RenewableResourceRewardView : RewardView
	{
		public RenewableResourceRewardView(StateManager stateManager, RenewableResourceReward reward)
			: base(stateManager, reward)
		{
			Amount = reward.Amount.Number(stateManager.Player.Randoms);
			RenewableResource itemRenewableResource = reward.PinReward().PathResult.GetResult<RenewableResource>();
			IconMedium = stateManager.Views.RenewableResourcesView[itemRenewableResource.Id].IconMedium;
			IconLarge = stateManager.Views.RenewableResourcesView[itemRenewableResource.Id].IconLarge;
			IconSmall = stateManager.Views.RenewableResourcesView[itemRenewableResource.Id].IconSmall;
		    ShopPrefab = stateManager.Views.RenewableResourcesView[itemRenewableResource.Id].ShopPrefab;
            Hidden = stateManager.Views.RenewableResourcesView[itemRenewableResource.Id].Hidden;
		}
	}
}
