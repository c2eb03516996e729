/*
 * Animates a collected resource item. Init reads the resource id and an optional label and sprite,
 * and Animate makes the item glow and scale, then flies it along a spline toward the matching
 * resource counter on the open mobile dialog or current screen. The target lookups may set
 * _buyableResource and negate the spline's curve point; when the spline ends, SplineOnAnimated
 * plays that counter's collect animation and destroys the item. A resource id with no case keeps
 * the default target.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.Components.ResourcesLoad;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using Assets.game.views.Transactions;
using UnityEngine;

namespace Assets.game.views.Transactions
{
  public class ResourseItemAnimationView : AnimationView
  {
    public UILabel AmountLabel;
    public UISprite AmountSprite;
    public TweenScale TweenScale;
    public SplineAnimation SplineAnimation;
    public AnimationView FxGlow;
    public Transform PinTransform;
    /// <summary>
    /// The counter that receives the item, set by the screen lookups and used when the flight ends;
    /// it stays null when no lookup assigns it.
    /// </summary>
    private UiResourceView _buyableResource;
    /// <summary>
    /// Resource id from the parameters; it selects the target in every lookup switch.
    /// </summary>
    private string _resourceId;

    public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
    {
      base.Init(stateManager, parameters);
      this._resourceId = this.GetParam<string>("resource_id");
      // With a simple_play parameter the label and sprite keep their prefab values; otherwise they
      // are read from the text, sprite_atlas and sprite_name parameters.
      if (!this.Parameters.ContainsKey("simple_play"))
      {
        this.AmountLabel.text = this.GetParam<string>("text");
        this.AmountSprite.atlas = this.GetParam<UIAtlas>("sprite_atlas");
        this.AmountSprite.spriteName = this.GetParam<string>("sprite_name");
      }
      // Resets the pin to the item's own origin before the animation starts.
      this.PinTransform.localPosition = Vector3.zero;
    }

    protected override IEnumerator Animate()
    {
      ResourseItemAnimationView itemAnimationView = this;
      // The default target is 10 world units above the item with z 0, so an item at (1, 2, 5) aims
      // at (1, 12, 0); lookups that match no case keep this target.
      Vector3 vector3 = itemAnimationView.transform.position;
      double x1 = (double) vector3.x;
      vector3 = itemAnimationView.transform.position;
      double num = (double) vector3.y + 10.0;
      Vector3 globalPosition = new Vector3((float) x1, (float) num);
      UIPanel componentInChildren = itemAnimationView.GetComponentInChildren<UIPanel>();
      // Raises the item's panel 700 sorting steps above its previous order, so it draws over
      // panels with lower orders during the flight.
      componentInChildren.sortingOrder = componentInChildren.sortingOrder + 700;
      itemAnimationView.FxGlow.Play();
      itemAnimationView.TweenScale.PlayForward();
      // Waits for the scale tween to finish before choosing a target, so the flight starts from
      // the scaled item.
      yield return (object) new WaitForSeconds(itemAnimationView.TweenScale.duration);
      UILabel componentInChildren1 = itemAnimationView.GetComponentInChildren<UILabel>();
      // Re-processes the first child label's text after scaling; this is skipped when no label
      // exists.
      if ((Object) componentInChildren1 != (Object) null)
        componentInChildren1.ProcessText();
      // The transactions dialog is used as the target source only on mobile and only while it is
      // open; otherwise the current screen's type picks the lookup.
      UiTransactionsView uiTransactionsView = itemAnimationView._stateManager.Display.FindOpenDialog("UITransactionsView_Mobile") as UiTransactionsView;
      if (ScreenInfo.IsMobile && (Object) uiTransactionsView != (Object) null)
      {
        itemAnimationView.GetTargetForMobile(ref globalPosition, uiTransactionsView);
      }
      else
      {
        UiScreenView currentScreen = itemAnimationView._stateManager.Display.CurrentScreen;
        if (itemAnimationView._stateManager.Display.CurrentScreen is UiMainScreenView)
          itemAnimationView.GetTargetPosition4MainScreen(currentScreen as UiMainScreenView, ref globalPosition);
        else if (itemAnimationView._stateManager.Display.CurrentScreen is UiPvEScreenView)
          itemAnimationView.GetTargetPosition4PveScreen(currentScreen as UiPvEScreenView, ref globalPosition);
        else if (itemAnimationView._stateManager.Display.CurrentScreen is UiPvPScreenView)
          itemAnimationView.GetTargetPosition4PvpScreen(currentScreen as UiPvPScreenView, ref globalPosition);
        else if (itemAnimationView._stateManager.Display.CurrentScreen is UiMapScreenView)
          itemAnimationView.GetTargetPosition4MapScreen(currentScreen as UiMapScreenView, ref globalPosition);
        // The PvE lookup writes Vector3.zero when its counter or component is missing, and a
        // counter at the world origin also lands here; the item then aims 2 units right and 2 up
        // of itself, so (1, 2) gives (3, 4).
        if (globalPosition == Vector3.zero)
        {
          Vector3 position = itemAnimationView.transform.position;
          double x2 = (double) position.x + 2.0;
          position = itemAnimationView.transform.position;
          double y = (double) position.y + 2.0;
          Vector2 vector = new Vector2((float) x2, (float) y);
          globalPosition = (Vector3) vector;
        }
      }
      // The spline runs in the parent's local space: From is the current local position, and To
      // converts the world target into parent-local coordinates and drops z.
      itemAnimationView.SplineAnimation.From = new Vector2(itemAnimationView.transform.localPosition.x, itemAnimationView.transform.localPosition.y);
      itemAnimationView.SplineAnimation.To = (Vector2) itemAnimationView.transform.parent.InverseTransformPoint(globalPosition);
      // Each call to Animate adds another subscription to OnAnimated.
      itemAnimationView.SplineAnimation.OnAnimated += new SplineAnimation.AnimationEnd(itemAnimationView.SplineOnAnimated);
      itemAnimationView.SplineAnimation.Play();
    }

    /// <summary>
    /// Mobile targets are the transactions dialog's crystal, gold and food icons or its shield tab.
    /// This lookup never sets _buyableResource, so no collect animation plays at the end.
    /// </summary>
    private void GetTargetForMobile(ref Vector3 globalPosition, UiTransactionsView view)
    {
      switch (this._resourceId)
      {
        case "crystals":
          globalPosition = view.ResourcesController.CrystalsIcon.position;
          break;
        case "gold":
          globalPosition = view.ResourcesController.GoldIcon.position;
          break;
        case "food":
          globalPosition = view.ResourcesController.FoodIcon.position;
          break;
        case "shield":
          globalPosition = view.TabsShield.transform.position;
          break;
      }
    }

    /// <summary>
    /// On the main screen every case records the counter and aims at its icon sprite; crystals,
    /// pve_energy and shield also set the spline's Point to the negation of this object's
    /// SplineAnimation Point, bending the path the other way.
    /// </summary>
    private void GetTargetPosition4MainScreen(UiMainScreenView screen, ref Vector3 position)
    {
      switch (this._resourceId)
      {
        case "crystals":
          this._buyableResource = screen.CrystalsView.GetComponent<UiResourceView>();
          // The as-cast must match the counter's concrete type; a mismatch yields null, and the
          // IconSprite access then throws.
          position = ((Component) (this._buyableResource as UiStaticResourceView).IconSprite).transform.position;
          this.SplineAnimation.Point = -((Component) this).GetComponent<SplineAnimation>().Point;
          break;
        case "gold":
          this._buyableResource = screen.GoldView.GetComponent<UiResourceView>();
          position = ((Component) (this._buyableResource as UiLimitedResourceView).IconSprite).transform.position;
          break;
        case "food":
          this._buyableResource = screen.FoodView.GetComponent<UiResourceView>();
          position = ((Component) (this._buyableResource as UiLimitedResourceView).IconSprite).transform.position;
          break;
        case "pve_energy":
          this._buyableResource = screen.PveEnergyView.GetComponent<UiResourceView>();
          position = ((Component) (this._buyableResource as UiRenewableResourceView).IconSprite).transform.position;
          this.SplineAnimation.Point = -((Component) this).GetComponent<SplineAnimation>().Point;
          break;
        case "shield":
          this._buyableResource = screen.ShieldView.GetComponent<UiResourceView>();
          position = ((Component) (this._buyableResource as UiTimeResourceView).IconSprite).transform.position;
          this.SplineAnimation.Point = -((Component) this).GetComponent<SplineAnimation>().Point;
          break;
      }
    }

    /// <summary>
    /// The PvE screen checks each counter and its component for null and writes Vector3.zero when
    /// either is missing, which triggers the fallback target in Animate; in that case
    /// _buyableResource may be null.
    /// </summary>
    private void GetTargetPosition4PveScreen(UiPvEScreenView screen, ref Vector3 position)
    {
      switch (this._resourceId)
      {
        case "crystals":
          if ((Object) screen.CrystalsView != (Object) null)
          {
            this._buyableResource = screen.CrystalsView.GetComponent<UiResourceView>();
            if ((Object) this._buyableResource != (Object) null)
            {
              position = ((Component) (this._buyableResource as UiStaticResourceView).IconSprite).transform.position;
              this.SplineAnimation.Point = -((Component) this).GetComponent<SplineAnimation>().Point;
            }
            else
              position = Vector3.zero;
          }
          else
            position = Vector3.zero;
          break;
        case "gold":
          if ((Object) screen.GoldView != (Object) null)
          {
            this._buyableResource = screen.GoldView.GetComponent<UiResourceView>();
            position = !((Object) this._buyableResource != (Object) null) ? Vector3.zero : ((Component) (this._buyableResource as UiLimitedResourceView).IconSprite).transform.position;
          }
          else
            position = Vector3.zero;
          break;
        case "food":
          if ((Object) screen.FoodView != (Object) null)
          {
            this._buyableResource = screen.FoodView.GetComponent<UiResourceView>();
            position = !((Object) this._buyableResource != (Object) null) ? Vector3.zero : ((Component) (this._buyableResource as UiLimitedResourceView).IconSprite).transform.position;
          }
          else
            position = Vector3.zero;
          break;
      }
    }

    /// <summary>
    /// On the PvP screen gold and food use the PvP-specific limited resource counter type, and only
    /// crystals negates the curve point.
    /// </summary>
    private void GetTargetPosition4PvpScreen(UiPvPScreenView screen, ref Vector3 position)
    {
      switch (this._resourceId)
      {
        case "crystals":
          this._buyableResource = ((Component) screen.Crystals).GetComponent<UiResourceView>();
          position = ((Component) (this._buyableResource as UiStaticResourceView).IconSprite).transform.position;
          this.SplineAnimation.Point = -((Component) this).GetComponent<SplineAnimation>().Point;
          break;
        case "gold":
          // "gold" flies to the GoldResources counter on this screen.
          this._buyableResource = ((Component) screen.GoldResources).GetComponent<UiResourceView>();
          position = ((Component) (this._buyableResource as UiPvPLimitedResourcesView).IconSprite).transform.position;
          break;
        case "food":
          this._buyableResource = ((Component) screen.FoodResources).GetComponent<UiResourceView>();
          position = ((Component) (this._buyableResource as UiPvPLimitedResourcesView).IconSprite).transform.position;
          break;
      }
    }

    /// <summary>
    /// The map screen skips a null counter, which keeps the default target above the item and
    /// leaves _buyableResource unset; crystals and pve_energy negate the curve point.
    /// </summary>
    private void GetTargetPosition4MapScreen(UiMapScreenView screen, ref Vector3 position)
    {
      switch (this._resourceId)
      {
        case "pve_energy":
          if ((Object) screen.PveEnergyResources != (Object) null)
          {
            this._buyableResource = ((Component) screen.PveEnergyResources).GetComponent<UiResourceView>();
            position = ((Component) (this._buyableResource as UiRenewableResourceView).IconSprite).transform.position;
            this.SplineAnimation.Point = -((Component) this).GetComponent<SplineAnimation>().Point;
          }
          break;
        case "crystals":
          if ((Object) screen.Crystals != (Object) null)
          {
            this._buyableResource = ((Component) screen.Crystals).GetComponent<UiResourceView>();
            position = ((Component) (this._buyableResource as UiStaticResourceView).IconSprite).transform.position;
            this.SplineAnimation.Point = -((Component) this).GetComponent<SplineAnimation>().Point;
          }
          break;
        case "food":
          if ((Object) screen.FoodResources != (Object) null)
          {
            this._buyableResource = ((Component) screen.FoodResources).GetComponent<UiResourceView>();
            position = ((Component) (this._buyableResource as UiLimitedResourceView).IconSprite).transform.position;
          }
          break;
      }
    }

    /// <summary>
    /// Runs when the spline ends: it plays the collect animation on the matched counter if there is
    /// one, then destroys this item.
    /// </summary>
    private void SplineOnAnimated(SplineAnimation sender)
    {
      if ((Object) this._buyableResource != (Object) null)
        this._buyableResource.CollectResourceAnimation();
      this.DoDestroy();
    }
  }
}
