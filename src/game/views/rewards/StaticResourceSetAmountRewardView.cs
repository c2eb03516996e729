/*
 * Fills the icon fields of a set-amount reward view for a static resource. Each icon is copied
 * from the static resources view entry keyed by the Id of reward.Resource(). The base
 * SetAmountRewardView constructor runs before these assignments.
 */
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using assets.framework.models.resources.staticResources;

namespace Assets.game.views.rewards {
	public class StaticResourceSetAmountRewardView : SetAmountRewardView {

		public StaticResourceSetAmountRewardView(StateManager stateManager, StaticResourceSetAmountReward reward) : base(stateManager, reward) {
			// reward.Resource() is called again for each field, and every lookup uses its Id;
			// besides the shared icons, IconStored and IconAmount are taken here.
			this.IconMedium        = stateManager.Views.StaticResourcesView[reward.Resource().Id].IconMedium;
			this.IconSmall         = stateManager.Views.StaticResourcesView[reward.Resource().Id].IconSmall;
			this.IconLarge         = stateManager.Views.StaticResourcesView[reward.Resource().Id].IconLarge;
			this.IconStored        = stateManager.Views.StaticResourcesView[reward.Resource().Id].IconStored;
			this.IconAmount        = stateManager.Views.StaticResourcesView[reward.Resource().Id].IconAmount;
			this.FlyingIcon        = stateManager.Views.StaticResourcesView[reward.Resource().Id].FlyingIcon;
			this.CollectedIcon     = stateManager.Views.StaticResourcesView[reward.Resource().Id].CollectedIcon;
		}
	}
}
