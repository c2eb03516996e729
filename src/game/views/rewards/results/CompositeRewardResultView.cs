/*
 * Turns a composite reward result into one result view per part. Each part's view is built by the
 * factory, keyed by that part's Type, and the views are kept in order in RewardResults.
 */
using Assets.game.stateManager;
using assets.framework.models.rewards.results;
using assets.framework.core.factories;
using System.Collections.Generic;

namespace Assets.game.views.rewards.results {
	public class CompositeRewardResultView : RewardResultView {

		public CompositeRewardResultView(StateManager stateManager, IRewardResult rewardResult)
		{
			var compositeRewardResult = (CompositeRewardResult)rewardResult;
			// This replaces the list the base constructor filled with this view, so the composite
			// lists only its parts; an empty Results leaves it empty.
			this.RewardResults = new List<RewardResultView>();
			foreach (var partialRewardResult in compositeRewardResult.Results)
			{
				var partialRewardResultView = (RewardResultView) FactoryManager.Instance.Build<StateManager, IRewardResult>(typeof(RewardResultView), partialRewardResult.Type, stateManager, partialRewardResult);
				this.RewardResults.Add(partialRewardResultView);
			}
		}
	}
}
