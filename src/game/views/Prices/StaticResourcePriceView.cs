/*
 * Fills the shared price view fields for a static resource price: id, runtime type, three icon
 * names from the static resources view table keyed by resource id, the amount and the resource.
 */
using assets.framework.models.resources.staticResources;
using Assets.game.stateManager;

namespace Assets.game.views.Prices
{
  public class StaticResourcePriceView : PriceView
  {
    public StaticResourcePriceView(StateManager stateManager, StaticResourcePrice price)
      : base(stateManager, (assets.framework.models.prices.Price) price)
    {
      this.IdResource = price.Resource().Id;
      this.TypeResource = price.Resource().GetType();
      this.IconMedium = stateManager.Views.StaticResourcesView[price.Resource().Id].IconMedium;
      this.IconSmall = stateManager.Views.StaticResourcesView[price.Resource().Id].IconSmall;
      this.IconLarge = stateManager.Views.StaticResourcesView[price.Resource().Id].IconLarge;
      // The amount is resolved through the player's Randoms and stored as an int, so it is fixed
      // at construction.
      this.Amount = price.Amount.Number(stateManager.Player.Randoms);
      this.Resource = (assets.framework.models.resources.resources.IResource) price.Resource();
    }
  }
}
