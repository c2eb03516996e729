/*
 * Fills a set-amount price view for a static resource: the three icon names come from the static
 * resources view table keyed by the resource id, and the resource itself is stored.
 */
using assets.framework.models.resources.staticResources;
using Assets.game.stateManager;

namespace Assets.game.views.Prices.SetAmount
{
  public class StaticResourceSetAmountPriceView : SetAmountPriceView
  {
    public StaticResourceSetAmountPriceView(StateManager stateManager, StaticResourceSetAmountPrice price)
    {
      this.IconMedium = stateManager.Views.StaticResourcesView[price.Resource().Id].IconMedium;
      this.IconSmall = stateManager.Views.StaticResourcesView[price.Resource().Id].IconSmall;
      this.IconLarge = stateManager.Views.StaticResourcesView[price.Resource().Id].IconLarge;
      this.Resource = (assets.framework.models.resources.resources.IResource) price.Resource();
    }
  }
}
