/*
 * Base view for one building entry in the shop, holding NGUI widget references set in the
 * inspector. Init stores the state manager, template and builder view and fills the title and
 * description from the localized texts of the building view in builder map "0"; UpdateView records
 * the marked and locked flags and refreshes those texts. Clicks go through ItemWasClicked to the
 * overridable DoOnClicked, empty here, and subclasses can call CreateBuilding to start placing the
 * building.
 */
using Assets.framework.models.buildings;
using Assets.game.Components;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using UnityEngine;

namespace Assets.game.views.Inventory
{
  public class UiBaseShopItemView : MonoBehaviour
  {
    public UISprite BackgroundSprite;
    public GameObject ItemPlacer;
    public UILabel TitleLabel;
    public UILabel DescritionLabel;
    public GameObject PriceGo;
    public UISprite PriceSprite;
    public UILabel PriceLabel;
    public UILabel BuiltLabel;
    public UILabel LockedLabel;
    public Animator ItemAnimator;
    public UISprite PriceBack;
    public UIDragCamera DragCamera;
    protected StateManager _stateManager;
    protected UiBuilderView _uiBuilderView;
    protected GameObject _lockedView;
    protected Building _building;
    protected Animation Animation;
    protected bool _marked;
    protected bool _locked;

    [HideInInspector]
    public BuildingTemplate BuildingTemplate { get; private set; }

    public virtual void Init(StateManager stateManager, BuildingTemplate buildingTemplate, UiBuilderView uiBuilderView,
      string paintId = "")
    {
      _stateManager = stateManager;
      BuildingTemplate = buildingTemplate;
      _uiBuilderView = uiBuilderView;
      // Requires LockedLabel to have a parent; that parent object is kept as the locked overlay.
      _lockedView = LockedLabel.transform.parent.gameObject;
      Animation = GetComponent<Animation>();
      UpdateLocalizeText();
    }

    /// <summary>
    /// Depends on Init having set _stateManager and BuildingTemplate.
    /// </summary>
    private void UpdateLocalizeText()
    {
      var buildingView = _stateManager.Views.BuilderMapsView["0"].BuildingsView[BuildingTemplate.Id];
      TitleLabel.text = Localization.Get(buildingView.Name);
      DescritionLabel.text = Localization.Get(buildingView.ShopDescription);
    }

    public virtual void UpdateView(bool marked = false, bool locked = false)
    {
      _marked = marked;
      _locked = locked;
      UpdateLocalizeText();
    }

    public virtual void ItemWasClicked()
    {
      DoOnClicked();
    }

    public virtual void DoOnClicked(bool lockToMouse = false)
    {
    }

    /// <summary>
    /// Nothing is created unless the level "0" price and requirement and the template's own
    /// requirement all pass, or while an object is already in the drag slot.
    /// </summary>
    protected virtual void CreateBuilding(bool lockToMouse = false)
    {
      if (!BuildingTemplate.Levels["0"].Price.Check() || !BuildingTemplate.Levels["0"].Requirement.Check() ||
          !BuildingTemplate.Requirement.Check())
      {
        return;
      }
      if (_uiBuilderView.DragObjectPlace.transform.childCount > 0)
      {
        return;
      }
      // The third argument tells the builder whether any cells are currently highlighted.
      if (_uiBuilderView.HighlightedCells != null && _uiBuilderView.HighlightedCells.Count > 0)
      {
        _uiBuilderView.CreateBuildingTemplateObject(BuildingTemplate, -1, true, lockToMouse);
      }
      else
      {
        _uiBuilderView.CreateBuildingTemplateObject(BuildingTemplate, -1, false, lockToMouse);
      }

      // After the template object is created, any open shop view is hidden.
      if (_stateManager.Display.CurrentShopView != null)
      {
        _stateManager.Display.CurrentShopView.Hide();
      }
    }
  }
}
