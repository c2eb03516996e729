/*
 * Builds a view for a composite price by asking the factory for one child price view per contained
 * price, keyed by that price's Type.
 */
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.models.prices;
using Assets.game.stateManager;

namespace Assets.game.views.Prices
{
  public class CompositePriceView : PriceView
  {
    public CompositePriceView(StateManager stateManager, CompositePrice price)
      : base(stateManager, (Price) price)
    {
      foreach (Price price1 in price.Prices)
      {
        PriceView priceView = (PriceView) FactoryManager.Instance.Build<StateManager, Price>(typeof (PriceView), price1.Type, stateManager, price1);
        this.PricesView.Add(priceView);
      }
      // The base constructor put this view into PricesView; removing it leaves only the child
      // views for the PriceView lookups to scan.
      this.PricesView.Remove((PriceView) this);
    }
  }
}
