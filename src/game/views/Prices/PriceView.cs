/*
 * Base view for a price: subclass constructors fill the resource id, type, icons, resource and
 * amount, and PricesView starts holding the view itself. Subclasses add or remove entries in that
 * list, and the two query methods scan it to group resources by type or total the amounts for one
 * resource.
 */
using System;
using System.Collections.Generic;
using assets.framework.models.prices;
using Assets.game.stateManager;
using assets.framework.models.resources.resources;

namespace Assets.game.views.Prices
{
  public class PriceView
  {
    /// <summary>
    /// Starts with this view; composite and requirement views change its contents.
    /// </summary>
    public List<PriceView> PricesView = new List<PriceView>();

    public PriceView(StateManager stateManager, Price price)
    {
      this.PricesView.Add(this);
    }

    public string IdResource { get; protected set; }

    public Type TypeResource { get; protected set; }

    public string IconMedium { get; protected set; }

    public string IconSmall { get; protected set; }

    public string IconLarge { get; protected set; }

    public IResource Resource { get; protected set; }

    public int Amount { get; protected set; }

    public Dictionary<string, T> GetResource<T>() where T : class
    {
      Dictionary<string, T> dictionary = new Dictionary<string, T>();
      foreach (PriceView priceView in this.PricesView)
      {
        // Matching is by exact runtime type, a later entry with the same id overwrites an earlier
        // one, and a failed cast stores null.
        if (priceView.TypeResource == typeof (T))
          dictionary[priceView.IdResource] = priceView.Resource as T;
      }
      return dictionary;
    }

    /// <summary>
    /// Sums Amount over every entry matching both id and type and writes the total into the first
    /// match, changing that view: amounts 5 and 3 leave the first view at 8. Returns null when
    /// nothing matches.
    /// </summary>
    public PriceView ResourceSumPriceView(string id, Type type)
    {
      PriceView priceView1 = (PriceView) null;
      int num = 0;
      foreach (PriceView priceView2 in this.PricesView)
      {
        if (priceView2.IdResource == id && priceView2.TypeResource == type)
        {
          if (priceView1 == null)
            priceView1 = priceView2;
          num += priceView2.Amount;
        }
      }
      if (priceView1 == null)
        return (PriceView) null;
      priceView1.Amount = num;
      return priceView1;
    }
  }
}
