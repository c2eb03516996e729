/*
 * Represents one building template at one level as an inventory slot. Init builds a preview of the
 * level under ItemPlacer, counts matching buildings on the builder map as the cap, and fills in
 * the labels. Add and Remove keep _itemBuildings and the "amount/max" label in step, with Add
 * optionally awarding the level's defence effect and Remove paying for it. A drag or a click turns
 * a held building into a live UiBuildingView under the builder's DragObjectPlace through
 * SpawnBuilding, which itself calls Remove. Drag end or click then settles the building on a free
 * cell, and a count of zero invokes DeletedItemAction.
 */
using System;
using System.Collections.Generic;
using Assets.framework.models.buildings;
using Assets.game;
using Assets.game.helpers;
using Assets.game.modelsView.buildings.levels;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings;
using UnityEngine;

public class UiInventoryItemView : MonoBehaviour
{
    public UIWidget Root;
    public UISprite BackgroundSprite;
    public GameObject ItemPlacer;
    public GameObject DefenceGo;
    public UISprite DefenceSprite;
    public UILabel AmountLabel;
    public UILabel DefenceLabel;
    public UILabel LevelLabel;
    public GameObject DragObjectPrefab;

    /// <summary>
    /// Invoked with this slot when a drag end or click leaves _amount at zero; it may be null.
    /// </summary>
    public Action<UiInventoryItemView> DeletedItemAction;

    /// <summary>
    /// Widget sizes applied by ResizeByResolution; the iPad size is used on every device that is
    /// not mobile.
    /// </summary>
    public Vector2 HorizontalSizeIpad;

    public Vector2 HorizontalSizeMobile;
    public Vector2 VerticalSizeMobile;

    private StateManager _stateManager;
    private UiBuilderView _uiBuilderView;

    /// <summary>
    /// _amount counts the buildings held in _itemBuildings and is shown against _maxAmount as
    /// "amount/max".
    /// </summary>
    private int _amount;
    private int _maxAmount;

    private GameObject _dragObject;

    private UIDragScrollView _dragScrollView;

    private UIRoot _uiRoot;

    /// <summary>
    /// Buildings held by this slot. SpawnBuilding takes the first one when none is given, and its
    /// call to Remove drops it, so the list shrinks as items are placed.
    /// </summary>
    private List<Building> _itemBuildings = new List<Building>();

    /// <summary>
    /// Set only when OnDragStart passes all its checks, so OnDrag and OnDragEnd ignore gestures
    /// that were left to scrolling.
    /// </summary>
    private bool _isDragging;

    private UiBuildingView _draggedBuildingView;

    public Assets.framework.models.buildings.BuildingTemplate BuildingTemplate { get; private set; }
    public string Level { get; private set; }

    private Assets.game.views.Inventory.UiInventoryView _inventoryView { get { return _screen.InventoryView; } }

    private Assets.game.views.UiMainScreenView _screen;

    private Assets.game.views.UiHUDText _uiHUDText;

    /// <summary>
    /// Must run before the other members are used, since it sets the views and state they read.
    /// ShowCap is called only after BuildingTemplate and _stateManager are assigned, because it
    /// reads both.
    /// </summary>
    public void Init(StateManager stateManager, Assets.framework.models.buildings.BuildingTemplate buildingTemplate,
        string level, UiBuilderView uiBuilderView)
    {
        _isDragging = false;

        _dragScrollView = GetComponent<UIDragScrollView>();

        _uiHUDText = new Assets.game.views.UiHUDText(stateManager, stateManager.Display.CurrentScreen.gameObject);
        _uiHUDText.SetSpeed(1f);

        // Found from the parent so that OnDrag can scale screen deltas by this root's
        // pixelSizeAdjustment.
        _uiRoot = NGUITools.FindInParents<UIRoot>(transform.parent);

        BuildingTemplate = buildingTemplate;
        _stateManager = stateManager;
        _uiBuilderView = uiBuilderView;

        Level = level;
        _amount = 0;
        _maxAmount = 0;

        ShowCap();

        _screen = _stateManager.Display.CurrentScreen as Assets.game.views.UiMainScreenView;

        var builderView = stateManager.Views.BuilderMapsView["0"].BuildingsView[BuildingTemplate.Id];

        var buildingLevelView = builderView.LevelsView[level];
        // Three quarters of the placer height. The preview is dropped by that much, so with a
        // placer 200 high it moves down 150.
        var dropOffset = (int)(ItemPlacer.GetComponent<UIWidget>().localSize.y * 0.75f);

        // The level's content is added under ItemPlacer and prepared as a shop item before being
        // shifted down by dropOffset.
        var go = _stateManager.Display.AddChild(ItemPlacer, buildingLevelView.Content, true);
        var uiBuildingView = go.GetComponent<UiBuildingView>();
        uiBuildingView.ShopItemPrepare();
        go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y - dropOffset);


        SetParticlesLocalSimulationSpace(go);

        // Inactive children are included. Each renderer moves to the Default sorting layer and
        // rises five above its own order, so an order of 2 becomes 7.
        var renderers = go.GetComponentsInChildren<Renderer>(true);
        foreach (var renderer1 in renderers)
        {
            renderer1.sortingLayerName = "Default";
            renderer1.sortingOrder += 5;
        }

        // _maxAmount counts every building on the builder map with this template id and level,
        // whether or not it is held here. With three such buildings the label starts at "0/3".
        foreach (var buildingsTemplates in _uiBuilderView.BuilderMap.Buildings)
        {
            foreach (var collection in buildingsTemplates.Value.GetCollection())
            {
                var buildingInstance = (Building) collection.Value;

                if (buildingsTemplates.Value.Id == buildingTemplate.Id && buildingInstance.Level.Id == level)
                {
                    _maxAmount++;
                }
            }
        }

        AmountLabel.text = _amount + "/" + _maxAmount;
        // Level is a zero-based numeric string shown one-based, so "0" displays as level 1; a
        // non-numeric level makes int.Parse throw.
        LevelLabel.text = Localization.Get("ui-lev", string.Empty) + " " +
                          (int.Parse(level) + 1);

        // Economics buildings get a green background and all others get blue; the sprite's
        // existing alpha is kept.
        BackgroundSprite.color =
            _uiBuilderView.BuilderMapView.BuildingsView[BuildingTemplate.Id].Category == "economics"
                ? new Color(100f/255f, 170f/255f, 30f/255f, BackgroundSprite.color.a)
                : new Color(30f/255f, 130f/255f, 170f/255f, BackgroundSprite.color.a);
    }

    /// <summary>
    /// Local simulation space makes the particles move with the preview's transform instead of
    /// staying behind in world space.
    /// </summary>
    private void SetParticlesLocalSimulationSpace(GameObject go)
    {
        var particleSystems = go.GetComponentsInChildren<ParticleSystem>();

        foreach (var particleSystem1 in particleSystems)
        {
            particleSystem1.simulationSpace = ParticleSystemSimulationSpace.Local;
        }
    }

    /// <summary>
    /// When the template requires a limited resource, the defence badge shows that resource's
    /// medium icon and the required amount; otherwise the badge is hidden.
    /// </summary>
    private void ShowCap()
    {
        var limitedResourceRequirement =
            BuildingTemplate.Requirement.GetRequirement<assets.framework.models.resources.limitedResources.LimitedResourceRequirement>()
                as assets.framework.models.resources.limitedResources.LimitedResourceRequirement;
        if (limitedResourceRequirement != null)
        {
            var limitedResource = limitedResourceRequirement.Path.PathResult
                .GetResult<assets.framework.models.resources.limitedResources.LimitedResource>();
            var resourceView = _stateManager.Views.LimitedResourcesView[limitedResource.Id];
            var contentView = _stateManager.Views.ContentsView[resourceView.IconMedium];

            var atlas = _stateManager.Display.LoadAtlas(contentView);

            DefenceSprite.atlas = atlas;
            DefenceSprite.spriteName = contentView.Sprite;
            DefenceLabel.text = limitedResourceRequirement.Amount.ToString();
        }
        else
        {
            DefenceGo.SetActive(false);
        }
    }

    /// <summary>
    /// inited decides whether the level's DefenceEffectReward is awarded; the count and label
    /// update either way.
    /// </summary>
    public void Add(Building item, bool inited)
    {
        _amount++;
        AmountLabel.text = _amount + "/" + _maxAmount;

        if (inited)
        {
            item.Level.DefenceEffectReward.Award();
        }

        _itemBuildings.Add(item);
    }

    /// <summary>
    /// SpawnBuilding calls this for each item it takes out, so every spawn pays the level's
    /// DefenceEffectPrice. At zero the preview under ItemPlacer is hidden.
    /// </summary>
    public void Remove(Building item)
    {
        _itemBuildings.Remove(item);
        _amount--;
        AmountLabel.text = _amount + "/" + _maxAmount;

        item.Level.DefenceEffectPrice.Pay();

        if (_amount == 0)
        {
            ItemPlacer.SetActive(false);
        }
    }

    private void OnDragStart()
    {
        // This is the same price check as in OnClickItem, but here a failure returns without any
        // message.
        if (!BuildingTemplate.Levels[Level].DefenceEffectPrice.Check())
        {
            return;
        }

        // totalDelta is the movement since the touch began, so the direction test covers the whole
        // gesture so far.
        var direction = UICamera.currentTouch.totalDelta;


        // On desktop or landscape mobile, a mainly vertical gesture returns here and stays with
        // the still-enabled scroll view. A totalDelta of (3, 10), for example, starts no drag.
        if ((!ScreenInfo.IsMobile || ScreenInfo.IsMobile && ScreenInfo.IsHorizontal) &&
            Mathf.Abs(direction.x) < Mathf.Abs(direction.y))
        {
            return;
        }
        // In portrait mobile the rule is reversed, and a mainly horizontal gesture returns
        // instead.
        if (ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal && Mathf.Abs(direction.y) < Mathf.Abs(direction.x))
        {
            return;
        }

        // Only one building may sit in DragObjectPlace at a time.
        if (_uiBuilderView.DragObjectPlace.transform.childCount > 0)
        {
            return;
        }

        // Scrolling stays off for the whole drag and is re-enabled in OnDragEnd.
        if (_dragScrollView != null) _dragScrollView.enabled = false;

        _isDragging = true;

        var go = SpawnBuilding();

        _draggedBuildingView = go.GetComponent<UiBuildingView>();
        _draggedBuildingView.SetDrag(true);

        // The shared DragObjectPlace is what moves during the drag. It is reset to unit scale and
        // starts at this slot's world position.
        _dragObject = _uiBuilderView.DragObjectPlace;
        _dragObject.transform.localScale = Vector3.one;
        _dragObject.transform.position = transform.position;
    }

    /// <summary>
    /// Screen-pixel deltas are multiplied by pixelSizeAdjustment to give UIRoot local units. With
    /// an adjustment of 2, a delta of (10, 0) moves the object 20 units right.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        if (!_isDragging) return;

        var localPos = _dragObject.transform.localPosition;

        localPos.x += delta.x*_uiRoot.pixelSizeAdjustment;
        localPos.y += delta.y*_uiRoot.pixelSizeAdjustment;

        _dragObject.transform.localPosition = localPos;
    }

    /// <summary>
    /// Returns null when the slot is empty. Otherwise it loads the level's prefab under
    /// DragObjectPlace, registers the view in _uiBuilderView.Buildings keyed by the building, and
    /// initialises it in inventory mode. Last it calls Remove, which pays the defence price and
    /// lowers the count.
    /// </summary>
    private GameObject SpawnBuilding(Building building = null)
    {
        if (_itemBuildings.Count > 0)
        {
            var buildingInstance = building ?? _itemBuildings[0];


            var builderView = _uiBuilderView.BuilderMapView.BuildingsView[BuildingTemplate.Id];
            var buildingLevelView = builderView.LevelsView[buildingInstance.Level.Id];
            var contentView = _stateManager.Views.ContentsView[buildingLevelView.Content];

            // The returned asset is used directly; the load callback does nothing.
            var asset = Assets.AssetLib.AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source,
                typeof (GameObject), obj => { });

            var go = NGUITools.AddChild(_uiBuilderView.DragObjectPlace,
                (asset as GameObject));

            var uiBuildingView = go.GetComponent<Assets.game.views.Builder.Buildings.UiBuildingView>();


            _uiBuilderView.Buildings[buildingInstance] = uiBuildingView;
            _uiBuilderView.CityManager.BuildingViewCreated(uiBuildingView);

			uiBuildingView.SetInventoryMode(true);

            uiBuildingView.Init(_stateManager, new Dictionary<string, object>
                {
                    {"buildingTemplate", BuildingTemplate},
                    {"building", buildingInstance},
                    {"buildingView", builderView},
                    {"dragObjectPlace", _uiBuilderView.DragObjectPlace},
                    {"cells", _uiBuilderView.Cells},
                    {"resourceViews", _uiBuilderView.ResourceViews},
                    {"buildings", _uiBuilderView.Buildings},
                    {"uiBuilderView", _uiBuilderView},
                   
                });


            uiBuildingView.SetInventoryView(_inventoryView);

            Remove(buildingInstance);

            return go;
        }
        return null;
    }

    /// <summary>
    /// A building whose current and last valid cells are both free stays where it was dropped;
    /// otherwise it moves to the first free cell.
    /// </summary>
    private void OnDragEnd()
    {
        if (!_isDragging) return;

        if (!_draggedBuildingView.CheckCellsIsFree(_draggedBuildingView.CurrentCellId)
            || !_draggedBuildingView.CheckCellsIsFree(_draggedBuildingView.ValidCellId))
        {
            AssignValidCellId();
        }

        _inventoryView.DropObject.SetActive(false);

        _draggedBuildingView.OnPressItem(null, false);

        if (_dragScrollView != null) _dragScrollView.enabled = true;

        // Unlike OnClickItem, this path only notifies the owner and does not destroy the slot.
        if (_amount == 0)
        {
            if (DeletedItemAction != null)
                DeletedItemAction.Invoke(this);
        }

        _isDragging = false;
    }

    /// <summary>
    /// cellId follows the position in _uiBuilderView.Cells. The first cell that is not busy and
    /// passes CheckCellsIsFree becomes both the valid and the current cell; if no cell qualifies,
    /// both ids stay unchanged.
    /// </summary>
    private void AssignValidCellId()
    {
        var cellId = 0;

        foreach (var cell in _uiBuilderView.Cells)
        {
            if (!cell.IsBusy && _draggedBuildingView.CheckCellsIsFree(cellId))
            {
                _draggedBuildingView.ValidCellId = cellId;
                _draggedBuildingView.CurrentCellId = cellId;
                break;
            }
            cellId++;
        }
    }

    /// <summary>
    /// Places an item without a drag, and a null model takes the first held building. Nothing
    /// happens while DragObjectPlace already has a child, and a failed defence price check shows a
    /// red HUD message instead.
    /// </summary>
    public void OnClickItem(Building buildingModel)
    {
        if (_uiBuilderView.DragObjectPlace.transform.childCount > 0)
        {
            return;
        }

        if (!BuildingTemplate.Levels[Level].DefenceEffectPrice.Check())
        {
            _uiHUDText.ShowHUDText(Localization.Get("ui-exceed_maximum_level_defence", string.Empty), Color.red,
                new Vector3(100f, 300f, 0f), string.Empty, 0f, 75, Assets.game.views.FontType.Totemrush);
            return;
        }


        var go = SpawnBuilding(buildingModel);

        _draggedBuildingView = go.GetComponent<UiBuildingView>();
        _draggedBuildingView.SetDrag(true);

        AssignValidCellId();
        _inventoryView.DropObject.SetActive(false);

        _draggedBuildingView.OnPressItem(null, false);
        _draggedBuildingView.CreateConstructionObjectOnMatch3Layer();

        // An emptied slot notifies its owner and then destroys its own GameObject.
        if (_amount == 0)
        {
            if (DeletedItemAction != null)
                DeletedItemAction.Invoke(this);

            Destroy(gameObject);
        }
    }

    private void OnClick()
    {
        OnClickItem(null);
    }

    /// <summary>
    /// Loops over a copy, because each OnClickItem ends in Remove, which changes _itemBuildings.
    /// </summary>
    public void SpawnAllItems()
    {
        var items = new List<Building>(_itemBuildings);
        foreach (var buildingInstance in items)
        {
            OnClickItem(buildingInstance);
        }
    }

    /// <summary>
    /// Buildings whose CheckCompleted is false are collected first, for the same reason:
    /// OnClickItem removes from _itemBuildings while it runs.
    /// </summary>
    public void PlaceUnderConstructionBuilding()
    {
        var placeItems = new List<Building>();

        foreach (var buildingInstance in _itemBuildings)
        {
            if (!buildingInstance.CheckCompleted())
            {
                placeItems.Add(buildingInstance);
            }
        }

        foreach (var buildingInstance in placeItems)
        {
            OnClickItem(buildingInstance);
        }
    }

    /// <summary>
    /// On mobile the landscape or portrait size is chosen by orientation; every other device gets
    /// the iPad size.
    /// </summary>
    public void ResizeByResolution()
    {
        if (ScreenInfo.IsMobile)
        {
            if (ScreenInfo.IsHorizontal)
            {
                Root.SetDimensions((int) HorizontalSizeMobile.x, (int) HorizontalSizeMobile.y);
            }
            else
            {
                Root.SetDimensions((int) VerticalSizeMobile.x, (int) VerticalSizeMobile.y);
            }

            // Deactivating and reactivating the root runs OnDisable and OnEnable across its
            // hierarchy; only the mobile branch does this.
            Root.gameObject.SetActive(false);
            Root.gameObject.SetActive(true);
        }
        else
        {
            Root.SetDimensions((int) HorizontalSizeIpad.x, (int) HorizontalSizeIpad.y);
        }
    }
}
