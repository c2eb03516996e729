/*
 * Base for shop price widgets: it stores the state manager and a parent object, and Init loads the
 * shared shop price prefab, attaches an instance under that parent and fills its icon and amount
 * label.
 */
using System;
using Assets.AssetLib;
using Assets.game.stateManager;
using Assets.game.views.Boosters;
using UnityEngine;

namespace Assets.game.views.Prices.ShopPrices
{
  public class UiShopPriceView
  {
    private StateManager _stateManager;
    private GameObject _target;

    public UiShopPriceView(StateManager stateManager, GameObject target)
    {
      this._stateManager = stateManager;
      this._target = target;
    }

    protected void Init(string icon, int amount)
    {
      // The icon name is a key into the content table, and its entry supplies the atlas and sprite
      // name used in the callback.
      Assets.game.modelsView.content.ContentView contentView = this._stateManager.Views.ContentsView[icon];
      Assets.game.modelsView.content.ContentView content = this._stateManager.Views.ContentsView["UIShopPriceView"];
      // The icon and label are filled inside the load callback, so the parent has no price child
      // until the asset has loaded.
      AssetManager.LoadAsset(content.Prefab, content.Path, content.Extension, content.Source, typeof (GameObject), (Action<UnityEngine.Object>) (prefab =>
      {
        GameObject gameObject = prefab as GameObject;
        UiShopPriceViewPrefab component = NGUITools.AddChild(this._target, gameObject).GetComponent<UiShopPriceViewPrefab>();
        component.Icon.atlas = this._stateManager.Display.LoadAtlas(contentView);
        component.Icon.spriteName = contentView.Sprite;
        component.Label.text = amount.ToString();
      }), false);
    }
  }
}
