/*
 * Shows a limited resource price in the shop by taking the medium icon from the resource's view
 * entry, resolving the amount with the player's randoms, and passing both to the base Init.
 */
using assets.framework.models.prices;
using assets.framework.models.resources.limitedResources;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Prices.ShopPrices
{
  public class UiShopLimitedResourcePriceView : UiShopPriceView
  {
    public UiShopLimitedResourcePriceView(StateManager stateManager, GameObject target, IPrice price)
      : base(stateManager, target)
    {
      // The cast throws if the price has any other type, so callers must pair this view with
      // limited resource prices.
      LimitedResourcePrice limitedResourcePrice = (LimitedResourcePrice) price;
      Assets.game.modelsView.resources.ResourceView resourceView = stateManager.Views.LimitedResourcesView[limitedResourcePrice.Resource().Id];
      this.Init(resourceView.IconMedium, limitedResourcePrice.Amount.Number(stateManager.Player.Randoms));
    }
  }
}
