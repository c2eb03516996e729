/*
 * Displays a wrapped reward result as its inner result. The inner result's view is built through
 * the factory, keyed by the inner result's Type. Icon, BoosterId, Amount, Hidden and the list of
 * results are then copied onto this wrapper.
 */
using assets.framework.core.factories;
using Assets.game.stateManager;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;

namespace Assets.game.views.rewards.results {
	public class WrappedRewardResultView : RewardResultView {
		public WrappedRewardResultView(StateManager stateManager, IRewardResult rewardResult) {
			var wrappedRewardResult      = (WrappedRewardResult) rewardResult;
			var innerRewardResult        = wrappedRewardResult.RewardResult;
			// The cast to WrappedRewardResult above throws if another result type is passed, and a
			// wrapped inner result recurses through this constructor.
			var rewardResultView         = (RewardResultView)FactoryManager.Instance.Build<StateManager, IRewardResult>(typeof(RewardResultView), innerRewardResult.Type, stateManager, innerRewardResult);
			// Hidden and RewardResults are copied as well, so a wrapped composite keeps its parts.
			this.Icon                    = rewardResultView.Icon;
			this.BoosterId               = rewardResultView.BoosterId;
			this.Amount                  = rewardResultView.Amount;
			this.Hidden                  = rewardResultView.Hidden;
			// For a plain inner result, the copied list holds the inner view rather than this
			// wrapper, because the base constructor's list is replaced.
			this.RewardResults           = rewardResultView.RewardResults;
		}
	}
}
