/*
 * Fills a set-amount price view for a limited resource: the three icon names come from the limited
 * resources view table keyed by the resource id, and the resource itself is stored.
 */
using assets.framework.models.resources.limitedResources;
using Assets.game.stateManager;

namespace Assets.game.views.Prices.SetAmount
{
  public class LimitedResourceSetAmountPriceView : SetAmountPriceView
  {
    public LimitedResourceSetAmountPriceView(StateManager stateManager, LimitedResourceSetAmountPrice price)
    {
      this.IconMedium = stateManager.Views.LimitedResourcesView[price.Resource().Id].IconMedium;
      this.IconSmall = stateManager.Views.LimitedResourcesView[price.Resource().Id].IconSmall;
      this.IconLarge = stateManager.Views.LimitedResourcesView[price.Resource().Id].IconLarge;
      this.Resource = (assets.framework.models.resources.resources.IResource) price.Resource();
    }
  }
}
