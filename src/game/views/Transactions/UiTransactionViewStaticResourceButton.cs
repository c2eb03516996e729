/*
 * Resolves ResourceId against the state manager's static-resource views through that collection's
 * indexer.
 */
using Assets.game.modelsView.resources;
using Assets.game.stateManager;

namespace Assets.game.views.Transactions
{
	public class UiTransactionViewStaticResourceButton : UiTransactionViewButton 
	{
		public override ResourceView ResourceView(StateManager stateManager)
		{
			return stateManager.Views.StaticResourcesView[ResourceId];
		}
	}
}
