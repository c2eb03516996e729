/*
 * Views a price gated by a requirement: when the requirement checks true, it builds a view for the
 * inner price through the factory and copies that view's fields; otherwise it removes itself from
 * PricesView, leaving the list empty.
 */
using assets.framework.core.factories;
using assets.framework.models.prices;
using Assets.game.stateManager;

namespace Assets.game.views.Prices
{
  public class RequirementPriceView : PriceView
  {
    public RequirementPriceView(StateManager stateManager, RequirementPrice price)
      : base(stateManager, (Price) price)
    {
      // The check runs once here, so later changes to the requirement do not update this view.
      if (price.Requirement.Check())
      {
        PriceView priceView = (PriceView) FactoryManager.Instance.Build<StateManager, IPrice>(typeof (PriceView), price.Price.Type, stateManager, price.Price);
        this.IconLarge = priceView.IconLarge;
        this.IconMedium = priceView.IconMedium;
        this.IconSmall = priceView.IconSmall;
        this.Amount = priceView.Amount;
        this.IdResource = priceView.IdResource;
        this.TypeResource = priceView.TypeResource;
        this.Resource = priceView.Resource;
      }
      else
        this.PricesView.Remove((PriceView) this);
    }
  }
}
