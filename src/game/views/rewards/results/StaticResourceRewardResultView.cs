/*
 * Displays a static resource reward result. The amount is taken from the result. Hidden, the
 * medium icon and BoosterId come from the static resources view entry for the result's resource
 * Id.
 */
using Assets.game.stateManager;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.resources.staticResources;
using Assets.game.modelsView.resources;

namespace Assets.game.views.rewards.results {
	public class StaticResourceRewardResultView : RewardResultView {
		public StaticResourceRewardResultView(StateManager stateManager, IRewardResult rewardResult) {
			var mixedRewardResult = (StaticResourceRewardResult) rewardResult;
			this.Amount           = mixedRewardResult.Amount;
			var resourceView      = stateManager.Views.StaticResourcesView[mixedRewardResult.Resource.Id];
			this.Hidden           = resourceView.Hidden;
			this.Icon             = resourceView.IconMedium;
			this.BoosterId        = resourceView.BoosterId;
		}
	}
}
