/*
 * Resolves ResourceId against the state manager's limited-resource views through that collection's
 * indexer.
 */
using Assets.game.modelsView.resources;
using Assets.game.stateManager;

namespace Assets.game.views.Transactions
{
	public class UiTransactionViewLimitedResourceButton : UiTransactionViewButton 
	{
		public override ResourceView ResourceView(StateManager stateManager)
		{
			return stateManager.Views.LimitedResourcesView[ResourceId];
		}
	}
}
