/*
 * Builds the display data for a time resource reward. The amount comes from the player's random
 * source, and the resource is resolved through the reward's pinned path. Icons, Hidden and
 * ShopPrefab are copied from that resource's time resources view entry.
 */
using Assets.framework.models.resources.timeResources;
using Assets.game.stateManager;

namespace Assets.game.views.rewards {
	public class TimeResourceRewardView : RewardView {
		public TimeResourceRewardView(StateManager stateManager, TimeResourceReward reward) : base(stateManager, reward) {
			this.Amount       = reward.Amount.Number(stateManager.Player.Randoms);
			var resource      = reward.PinReward().PathResult.GetResult<TimeResource>();
			this.ResourceId   = resource.Id;
			// The entry is looked up once and reused for each field.
			var resourceView  = stateManager.Views.TimeResourcesView[resource.Id];
			this.IconMedium   = resourceView.IconMedium;
			this.IconSmall    = resourceView.IconSmall;
			this.IconLarge    = resourceView.IconLarge;
			this.Hidden       = resourceView.Hidden;
			this.ShopPrefab   = resourceView.ShopPrefab;
		}
	}
}
