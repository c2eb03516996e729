/*
 * Builds the display data for a reward that grants a static resource. The base RewardView
 * constructor runs first. The rewarded resource is then resolved through the reward's pinned path,
 * and the amount is evaluated from the player's random source. Icons, store captions and flags are
 * copied from the static resources view entry keyed by that resource's Id.
 */
using Assets.game.stateManager;
using assets.framework.models.resources.staticResources;
using Assets.game.modelsView.resources;

namespace Assets.game.views.rewards {

	public class StaticResourceRewardView : RewardView {
		public StaticResourceRewardView(StateManager stateManager, StaticResourceReward reward) : base(stateManager, reward) {
			// The resolved resource supplies the Id that keys every view lookup below and is
			// stored as ResourceId.
			var StaticResource = reward.PinReward().PathResult.GetResult<StaticResource>();
			this.ResourceId    = StaticResource.Id;
			// The amount is evaluated once here against the player's random source and kept, so
			// later reads of Amount return this stored number.
			this.Amount        = reward.Amount.Number(stateManager.Player.Randoms);

			// Each assignment reads the same table entry again by the same Id, so all fields
			// describe one resource.
			IconMedium         = stateManager.Views.StaticResourcesView[StaticResource.Id].IconMedium;
			IconSmall          = stateManager.Views.StaticResourcesView[StaticResource.Id].IconSmall;
			IconLarge          = stateManager.Views.StaticResourcesView[StaticResource.Id].IconLarge;
			FlyingIcon         = stateManager.Views.StaticResourcesView[StaticResource.Id].FlyingIcon;
			CollectedIcon      = stateManager.Views.StaticResourcesView[StaticResource.Id].CollectedIcon;
			ShowChestReward    = stateManager.Views.StaticResourcesView[StaticResource.Id].ShowChestReward;
			FbConnectionReward = stateManager.Views.StaticResourcesView[StaticResource.Id].FbConnectionReward;
			BoosterId          = stateManager.Views.StaticResourcesView[StaticResource.Id].BoosterId;
			StoreCaptionText   = stateManager.Views.StaticResourcesView[StaticResource.Id].StoreCaptionText;
			StoreCaptionDescription = stateManager.Views.StaticResourcesView[StaticResource.Id].StoreCaptionDescription;
			StoreCaptionIcon   = stateManager.Views.StaticResourcesView[StaticResource.Id].StoreCaptionIcon;
			ShopPrefab         = stateManager.Views.StaticResourcesView[StaticResource.Id].ShopPrefab;
			Hidden             = stateManager.Views.StaticResourcesView[StaticResource.Id].Hidden;

		}
	}
}
