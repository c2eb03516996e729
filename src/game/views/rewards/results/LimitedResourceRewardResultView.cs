/*
 * Displays a limited resource reward result. The amount is taken directly from the result. The
 * icon is the IconMedium of the limited resources view entry for the result's resource Id, while
 * Hidden and BoosterId keep their defaults.
 */
using Assets.game.stateManager;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.resources.limitedResources;

namespace Assets.game.views.rewards.results {
	public class LimitedResourceRewardResultView : RewardResultView {
		public LimitedResourceRewardResultView(StateManager stateManager, IRewardResult rewardResult) {
			var limitedResourceRewardResult = (LimitedResourceRewardResult) rewardResult;
			this.Amount                     = limitedResourceRewardResult.Amount;
			var resourceView                = stateManager.Views.LimitedResourcesView[limitedResourceRewardResult.Resource.Id];
			this.Icon                       = resourceView.IconMedium;
		}
	}
}
