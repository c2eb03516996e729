/*
 * Shows buildings taken off the builder map as an inventory with one category view per building
 * category found in the builder map. Init must run after the "builderView" and "mainScreenView"
 * params are set, because it reads both before building the category views from the builder map.
 * Add moves a placed building into its category, frees its cells and destroys its map view, then
 * refreshes the blank-item state. Reposition chains the category views one after another,
 * vertically on desktop or mobile landscape and horizontally in mobile portrait.
 * IsSomethingChanged compares each building's stored Cells with the cells its map view now
 * occupies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.framework.models.buildings;
using Assets.game.Components.Resources;
using Assets.game.modelsView.buildings;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Inventory
{
	public class UiInventoryView : UiView
	{
		public UiInventoryRootSelecor InventorySelector;
		public GameObject UiInventoryCategoryViewPrefab;
		public GameObject ScrollPlace;
		public UIScrollView Scroll;
		public UILabel TitleLabel;
		public GameObject CloseButton;
		public GameObject DefLimitViewPlacer;
		public GameObject DropObject;
		public GameObject DefenceObject;
		public UIWidget AnchorTarget;
		public GameObject UiLimitedResourceUncountableViewPrefab;
		public int MaxVisibleBlankItems;

		/// <summary>
		/// Keyed by building category; Reposition lays views out in this dictionary's enumeration
		/// order, and Add looks its target view up here by category.
		/// </summary>
		private readonly Dictionary<string, UiInventoryCategoryView> _categoryViews = new Dictionary<string, UiInventoryCategoryView>();
		private Animation _animation;
		private UiBuilderView _uiBuilderView;
		/// <summary>
		/// Scratch state for Reposition, holding the key of the last laid-out category; reset to
		/// empty at the start of each pass.
		/// </summary>
		private string _prevCategoryKey;
		private UiMainScreenView _mainScreenView;
		public System.Action OnViewDestroyed;

		public bool IsShow { get; private set; }

		public string ShowAnimation { get; protected set; }

		public string HideAnimation { get; protected set; }

		private void Awake()
		{
			_animation = GetComponent<Animation>();
			// Parks the view 10000 units up on its parent's y axis.
			transform.localPosition = Vector3.up * 10000f;
			if (AnchorTarget != null)
			{
				Vector2 size = ScreenInfo.GetPixelScreenSizes();
				// Sizes the anchor widget to the full screen in pixels so anchored children follow
				// the screen size.
				AnchorTarget.SetDimensions((int) size.x, (int) size.y);
			}
		}

		protected override void Init()
		{
			base.Init();
			ShowAnimation = "Show_UIInventoryView";
			HideAnimation = "Hide_UIInventoryView";
			_uiBuilderView = this.Param["builderView"] as UiBuilderView;
			_mainScreenView = this.Param["mainScreenView"] as UiMainScreenView;
			_prevCategoryKey = string.Empty;
			TitleLabel.text = Localization.Get("ui-inventory");
			// Needs _uiBuilderView, so it must follow the param reads above.
			InitStartingView();
			GameObject view = NGUITools.AddChild(DefLimitViewPlacer, UiLimitedResourceUncountableViewPrefab);
			view.GetComponent<UiLimitedResourceUncountableView>().Init(StateManager, StateManager.Player.LimitedResources["buildings"]);
			CloseButton.GetComponent<UiButtonController>().Init(StateManager);
			UIEventListener.Get(CloseButton).onClickCustom += _mainScreenView.OnInventoryExitPressed;

			DropObject.SetActive(false);

			ScreenInfo.OnOrientationChange += OnResolutionChange;
			// Runs once now so the first layout matches the current orientation; DestroyWindow
			// removes this subscription.
			OnResolutionChange();
		}

		private void OnResolutionChange()
		{
			Reposition();
			InventorySelector.ChangeParent(Scroll, CloseButton, DefenceObject, DropObject);
			if (ScreenInfo.IsMobile)
			{
				UIWidget widget = DropObject.GetComponent<UIWidget>();
				// Landscape gives a tall 500 x 1536 drop area and portrait a wide 1536 x 500 one;
				// the collider below gets the same size so taps match what is drawn.
				widget.width = ScreenInfo.IsHorizontal ? 500 : 1536;
				widget.height = ScreenInfo.IsHorizontal ? 1536 : 500;
				BoxCollider boxCollider = DropObject.GetComponent<BoxCollider>();
				boxCollider.size = new Vector3(ScreenInfo.IsHorizontal ? 500 : 1536, ScreenInfo.IsHorizontal ? 1536 : 500, 1);
			}
		}

		private void InitStartingView()
		{
			BuildingView townhall = _uiBuilderView.BuilderMapView.BuildingsView["townhall"];
			// Townhall's category is registered first so it heads the layout.
			_categoryViews[townhall.Category] =
				NGUITools.AddChild(ScrollPlace, UiInventoryCategoryViewPrefab).GetComponent<UiInventoryCategoryView>();
			_categoryViews[townhall.Category].Init(StateManager, _uiBuilderView, this, townhall.Category, ScrollPlace.GetComponent<UIScrollView>());
			foreach (KeyValuePair<string, BuildingTemplate> pair in _uiBuilderView.BuilderMap.Buildings)
			{
				BuildingView view = _uiBuilderView.BuilderMapView.BuildingsView[pair.Value.Id];
				string category = view.Category;
				if (!_categoryViews.ContainsKey(category))
				{
					// A building with a non-empty IllusionFor gets no category of its own, so its
					// category only has a view if a non-illusion building shares it.
					if (string.IsNullOrEmpty(view.IllusionFor))
					{
						_categoryViews[category] = NGUITools.AddChild(ScrollPlace, UiInventoryCategoryViewPrefab).
							GetComponent<UiInventoryCategoryView>();
						_categoryViews[category].Init(StateManager, _uiBuilderView, this, category, ScrollPlace.GetComponent<UIScrollView>());
					}
				}
			}
			Reposition();
		}

		public void Add(UiBuildingView uiBuildingView)
		{
			string category = uiBuildingView.BuildingView.Category;
			foreach (int cellNumber in uiBuildingView.InventoryCells)
			{
				// Frees every grid cell the building held before it leaves the map.
				_uiBuilderView.Cells[cellNumber].IsBusy = false;
			}

			if (string.IsNullOrEmpty(uiBuildingView.BuildingView.IllusionFor))
			{
				_categoryViews[category].Add(uiBuildingView.Building, uiBuildingView.BuildingTemplate, uiBuildingView.Building.Level.Id, true);
				Reposition();
			}
			else
			{
				// Illusions are not stored; their defence reward is awarded instead.
				uiBuildingView.Building.Level.DefenceEffectReward.Award();
			}

			if (uiBuildingView.BuildingView.Id == "illusion_builder")
			{
				// Illusions are copied into a separate list because each recursive Add removes an
				// entry from _uiBuilderView.Buildings, and changing a Dictionary while enumerating
				// it throws InvalidOperationException.
				List<Building> illusions = new List<Building>();
                foreach (KeyValuePair<Building, UiBuildingView> pair in _uiBuilderView.Buildings)
				{
					if (pair.Value.BuildingView.Category == "illusion")
					{
						illusions.Add(pair.Key);
					}
				}
				foreach (Building illusion in illusions)
				{
					Add(_uiBuilderView.Buildings[illusion]);
				}

				illusions.Clear();
			}

			uiBuildingView.InventoryCells.Clear();
			// Happens after the illusion pass so that pass can still find this building's entry.
			_uiBuilderView.Buildings.Remove(uiBuildingView.Building);
			uiBuildingView.DoDestroy();
			UpdateBlankItemsState();
		}

		public void ClearMap()
		{
			// Snapshots the targets first, since Add removes entries from the dictionary being
			// scanned; only completed buildings with a non-null view are taken.
			List<UiBuildingView> pairs = new List<UiBuildingView>();

			foreach (var pair in _uiBuilderView.Buildings)
			{
				if (pair.Value != null && pair.Key.CheckCompleted())
				{
					pairs.Add(pair.Value);
				}
			}

			foreach (UiBuildingView pair in pairs)
			{
				Add(pair);
			}

			Reposition();
		}

		public void PlaceAllEconomicsOnMap()
		{
			// Collects items of the "economics" and "main" categories only.
			List<UiInventoryItemView> itemViews = new List<UiInventoryItemView>();
			foreach (KeyValuePair<string, UiInventoryCategoryView> pair in _categoryViews)
			{
				if (pair.Key == "economics" || pair.Key == "main")
				{
					foreach (UiInventoryItemView itemView in pair.Value.ItemViews)
					{
						itemViews.Add(itemView);
					}
				}
			}

			List<UiInventoryItemView> placed = new List<UiInventoryItemView>();
			// heroes_tavern and townhall are spawned before everything else; the second loop then
			// spawns every collected item not already in placed.
			foreach (UiInventoryItemView view in itemViews)
			{
				if (view.BuildingTemplate.Id == "heroes_tavern" || view.BuildingTemplate.Id == "townhall")
				{
					view.SpawnAllItems();
					placed.Add(view);
				}
			}

			foreach (UiInventoryItemView view in itemViews)
			{
				if (!placed.Contains(view))
				{
					view.SpawnAllItems();
				}
			}
		}

		public void PlaceUnderConstructionBuildingOnMap()
		{
			List<UiInventoryItemView> itemViews = new List<UiInventoryItemView>();
			foreach (KeyValuePair<string, UiInventoryCategoryView> pair in _categoryViews)
			{
				foreach (UiInventoryItemView itemView in pair.Value.ItemViews)
				{
					itemViews.Add(itemView);
				}
			}

			foreach (UiInventoryItemView view in itemViews)
			{
				view.PlaceUnderConstructionBuilding();
			}
		}

		public void Reposition()
		{
			_prevCategoryKey = string.Empty;

			// Desktop and mobile landscape stack categories downward; mobile portrait lines them
			// up along x.
			if (!ScreenInfo.IsMobile || (ScreenInfo.IsMobile && ScreenInfo.IsHorizontal))
			{
				foreach (KeyValuePair<string, UiInventoryCategoryView> pair in _categoryViews)
				{
					Vector3 position = pair.Value.gameObject.transform.localPosition;
					if (_prevCategoryKey != string.Empty)
					{
						Vector3 prevPosition = _categoryViews[_prevCategoryKey].gameObject.transform.localPosition;
						// Each category starts where the previous one ends: first at y 0 with
						// height 300 puts the second at -300, and a second height of 200 puts the
						// third at -500. The first category keeps its current y.
						position.y = prevPosition.y - _categoryViews[_prevCategoryKey].GetHeight();
					}
					pair.Value.gameObject.transform.localPosition = new Vector3(0, position.y);
					_prevCategoryKey = pair.Key;
				}
				foreach (UiInventoryCategoryView v in _categoryViews.Values)
				{
					v.RepositionAllGrids();
				}
			}
			else
			{
				foreach (KeyValuePair<string, UiInventoryCategoryView> pair in _categoryViews)
				{
					Vector3 xPosition = pair.Value.gameObject.transform.localPosition;
					if (_prevCategoryKey != string.Empty)
					{
						// Same chaining along x: the next view sits at the previous x minus its
						// width, so views run toward negative x.
						xPosition.x = _categoryViews[_prevCategoryKey].gameObject.transform.localPosition.x -
						              _categoryViews[_prevCategoryKey].GetWidth();
					}
					pair.Value.gameObject.transform.localPosition = new Vector3(xPosition.x, 0);
					_prevCategoryKey = pair.Key;
				}
				foreach (UiInventoryCategoryView v in _categoryViews.Values)
				{
					v.RepositionAllGrids();
				}
			}
			UpdateBlankItemsState();

			ScrollPlace.GetComponent<UIScrollView>().ResetPosition();
			// A second reset runs 0.06 s later; the null checks cover the view being destroyed
			// before the timer fires.
			Timer.Create(0.06f, () =>
            {
				if (ScrollPlace != null)
				{
					UIScrollView scrollView = ScrollPlace.GetComponent<UIScrollView>();
					if (scrollView != null)
					{
						scrollView.ResetPosition();
					}
				}
			}, true);
		}

		public void UpdateBlankItemsState()
		{
			int itemsAmount = 0;
			foreach (KeyValuePair<string, UiInventoryCategoryView> pair in _categoryViews)
			{
				itemsAmount += pair.Value.ItemViews.Count;
			}
			// Example: with MaxVisibleBlankItems 10, seven items across all categories shows the
			// blanks and eleven hides them.
			InventorySelector.SetBlankItemsActive(itemsAmount <= MaxVisibleBlankItems);
		}

		public void Show()
		{
			DropObject.SetActive(false);
			IsShow = true;
			// The coroutine only starts the selector's show animation and ends at once.
			StartCoroutine(PlayShow());

			DefenceObject.SetActive(true);
		}

		private IEnumerator PlayShow()
		{
			InventorySelector.ShowAnimation();
			yield break;
		}

		public void Hide()
		{
			// Guard so a second Hide does not replay the hide animation or repeat the OnHide
			// tutorial step.
			if (!IsShow)
			{
				return;
			}
			DropObject.SetActive(false);

			IsShow = false;
			OnHide();
			// The Animation component is optional; without it only the selector animates.
			if (_animation != null)
			{
				_animation.Play(HideAnimation);
			}
			InventorySelector.HideAnimation();

			DefenceObject.SetActive(false);
		}

		private void OnHide()
		{
			UiMainScreenView screenView = StateManager.Display.CurrentScreen as UiMainScreenView;
			if (screenView != null)
			{
				screenView.TogglePveAndPvPButtonsAlpha(true);

				if (screenView.MiniTutorialManager.HasActiveTutorial())
				{
					screenView.MiniTutorialManager.ActionMade("inventory_closed");
				}
			}
		}

		public void DestroyWindow()
		{
			if (OnViewDestroyed != null)
			{
				OnViewDestroyed();
			}
			// A null delegate has no subscribers left, so there is nothing to remove.
			if (ScreenInfo.OnOrientationChange != null)
			{
				ScreenInfo.OnOrientationChange -= OnResolutionChange;
			}
			DoDestroy(true);
		}

		public bool EconomicsOnMap()
		{
			foreach (KeyValuePair<string, BuildingTemplate> buildingTemplatePair in _uiBuilderView.BuilderMap.Buildings)
			{
				BuildingView bView = _uiBuilderView.BuilderMapView.BuildingsView[buildingTemplatePair.Value.Id];
				foreach (KeyValuePair<string, object> buildingPair in buildingTemplatePair.Value.GetCollection())
				{
					Building building = (Building) buildingPair.Value;
					// An empty Cells list marks a building with no map position; the method
					// returns true as soon as one such building has the "economics" category.
					if (building.Cells.Count == 0)
					{
						string category = bView.Category;
						if (category == "economics")
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool IsSomethingChanged()
		{
			foreach (KeyValuePair<string, BuildingTemplate> buildingTemplatePair in _uiBuilderView.BuilderMap.Buildings)
			{
				foreach (KeyValuePair<string, object> buildingPair in buildingTemplatePair.Value.GetCollection())
				{
					Building building = (Building)buildingPair.Value;
					// Unplaced building: changed if its map view now holds inventory cells.
					if (building.Cells.Count == 0)
					{
						if (_uiBuilderView.Buildings.ContainsKey(building))
						{
							if (_uiBuilderView.Buildings[building].InventoryCells != null &&
								_uiBuilderView.Buildings[building].InventoryCells.Count > 0)
							{
								return true;
							}
						}
					}
					else
					{
						// Placed building: changed if it has no map view or its view holds no
						// cells.
						if (!_uiBuilderView.Buildings.ContainsKey(building) || _uiBuilderView.Buildings[building].InventoryCells == null ||
							_uiBuilderView.Buildings[building].InventoryCells.Count == 0)
						{
							return true;
						}
						// Only checks that each view cell is in Cells: view {4,6} against Cells
						// {4,5} is a change, view {4} against Cells {4,5} is not.
						foreach (int cellNumber in _uiBuilderView.Buildings[building].InventoryCells)
						{
							if (!building.Cells.Contains(cellNumber))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}


	}
}
