/*
 * Component on the shop price prefab that exposes its icon sprite and amount label.
 */
using UnityEngine;

namespace Assets.game.views.Prices.ShopPrices
{
  public class UiShopPriceViewPrefab : MonoBehaviour
  {
    public UISprite Icon;

    public UILabel Label;
  }
}
