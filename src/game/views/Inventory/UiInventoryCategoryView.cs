/*
 * Builds one inventory category: Init localizes the title and collects each building of the
 * builder map that occupies no cells and whose inventory category, or plain category when that is
 * empty, matches this one. Buildings are grouped into one item view per template id and level,
 * created from the "UIInventoryItemView" prefab with input forwarded to the inventory view.
 * _gridElementsCount tracks the item views and drives the size calculations; a view reporting
 * itself deleted is destroyed and both grids are repositioned. RepositionAllGrids lays items out
 * in a column or a row depending on the screen.
 */
using System;
using System.Collections.Generic;
using Assets.framework.models.buildings;
using Assets.game.modelsView.buildings;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using UnityEngine;

namespace Assets.game.views.Inventory
{
  public class UiInventoryCategoryView : MonoBehaviour
  {
    public UIGrid Grid;

    public UILabel TitleLabel;
    public UISprite TitleBackground;

    public Action<UiInventoryCategoryView> OnDeletedAllItems;
    public List<UiInventoryItemView> ItemViews { get; private set; }
    public string CategoryName { get; private set; }

    private StateManager _stateManager;
    private UiBuilderView _builderView;
    private UiInventoryView _inventoryView;
    /// <summary>
    /// Number of item views in Grid, raised in Add and lowered when a view is deleted.
    /// </summary>
    private int _gridElementsCount;

    public void Init(StateManager stateManager, UiBuilderView builderView, UiInventoryView inventoryView,
      string categoryName, UIScrollView scrollView)
    {
      _inventoryView = inventoryView;
      _stateManager = stateManager;
      _builderView = builderView;
      _gridElementsCount = 0;

      // "economics" is renamed before both the title key and CategoryName are set, so it shows and
      // matches as "main".
      if (categoryName == "economics")
      {
        categoryName = "main";
      }
      TitleLabel.text = Localization.Get("ui-category_" + categoryName);
      CategoryName = categoryName;

      ItemViews = new List<UiInventoryItemView>();
      InitItems();
    }

    private void InitItems()
    {
      foreach (var buildingTemplateData in _builderView.BuilderMap.Buildings)
      {
        var buildingView = _builderView.BuilderMapView.BuildingsView[buildingTemplateData.Value.Id];
        foreach (var buildingData in buildingTemplateData.Value.GetCollection())
        {
          var building = (Building)buildingData.Value;
          // Only buildings that occupy no cells are listed.
          if (building.Cells.Count == 0)
          {
            var category = buildingView.InventoryCategory;
            if (category == string.Empty)
            {
              category = buildingView.Category;
            }
            if (category == CategoryName)
            {
              Add(building, buildingTemplateData.Value, building.Level.Id, false);
            }
          }
        }
      }
      Grid.Reposition();
    }

    public void Add(Building building, BuildingTemplate buildingTemplate, string level, bool initialized = true)
    {
      var isFound = false;
      // A building of an already listed template and level joins that view instead of creating a
      // new one.
      foreach (var itemView in ItemViews)
      {
        if (itemView.BuildingTemplate.Id == buildingTemplate.Id && itemView.Level == level)
        {
          itemView.Add(building, initialized);
          isFound = true;
        }
      }

      if (!isFound)
      {
        var grid = Grid;
        _gridElementsCount++;
        var viewPrefab = _stateManager.Display.LoadPrefab("UIInventoryItemView");
        var inventoryItemView = NGUITools.AddChild(grid.gameObject, viewPrefab).GetComponent<UiInventoryItemView>();
        inventoryItemView.DeletedItemAction += DeletedItemAction;

        // UIForwardEvents sends this item's input events on to the inventory view.
        inventoryItemView.gameObject.GetComponent<UIForwardEvents>().target = _inventoryView.gameObject;
        ItemViews.Add(inventoryItemView);

        inventoryItemView.Init(_stateManager, buildingTemplate, level, _builderView);
        inventoryItemView.Add(building, initialized);

        grid.Reposition();
      }
    }

    private void DeletedItemAction(UiInventoryItemView item)
    {
      _gridElementsCount--;
      ItemViews.Remove(item);
      // Unity's Destroy completes only at the end of the frame, so the object is deactivated first
      // to hide it at once.
      item.gameObject.SetActive(false);
      Destroy(item.gameObject);
      Grid.Reposition();
      Grid.repositionNow = true;
      _inventoryView.Reposition();
    }

    /// <summary>
    /// Height of a vertical layout: 4 items with cellHeight 100 give 400. Also hides the title
    /// block as a side effect.
    /// </summary>
    public float GetHeight()
    {
      TitleLabel.transform.parent.gameObject.SetActive(false);
      var count = _gridElementsCount;
      var height = count * Grid.cellHeight;
      return height;
    }

    /// <summary>
    /// Width of a horizontal layout, count times cellWidth; likewise hides the title block.
    /// </summary>
    public float GetWidth()
    {
      TitleLabel.transform.parent.gameObject.SetActive(false);
      var count = _gridElementsCount;
      var width = count * Grid.cellWidth;
      return width;
    }

    public void RepositionAllGrids()
    {
      // Desktop screens and horizontal mobile screens use a column; vertical mobile screens use a
      // row.
      if (!ScreenInfo.IsMobile || ScreenInfo.IsMobile && ScreenInfo.IsHorizontal)
      {
        var count = _gridElementsCount;
        var height = count * Grid.cellHeight;

        var widget = Grid.GetComponent<UIWidget>();
        var titleHeight = 0;
        widget.height = (int)height;
        // titleHeight is 0, so the widget shifts down by half its height: 3 items with cellHeight
        // 120 give height 360 and a y of -180.
        widget.cachedTransform.localPosition = new Vector3(0, -(titleHeight / 2f + widget.localSize.y / 2), widget.cachedTransform.localPosition.z);
        TitleLabel.transform.parent.gameObject.SetActive(false);

        Grid.arrangement = UIGrid.Arrangement.Vertical;
      }
      else
      {
        var count = _gridElementsCount;
        var width = count * Grid.cellWidth;

        var widget = Grid.GetComponent<UIWidget>();
        var titleHeight = 0;
        widget.width = (int)width;
        // Mirrors the vertical case along x, shifting the widget left by half its width.
        widget.cachedTransform.localPosition = new Vector3(-(titleHeight / 2f + widget.localSize.x / 2), 0, widget.cachedTransform.localPosition.z);
        TitleLabel.transform.parent.gameObject.SetActive(false);

        Grid.arrangement = UIGrid.Arrangement.Horizontal;
      }

      // Each item view resizes for the current resolution before the final reposition.
      foreach (var itemView in ItemViews)
      {
        itemView.ResizeByResolution();
      }
      Grid.Reposition();
    }
  }
}
