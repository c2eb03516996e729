/*
 * Drives one building on the builder grid: placing a template that is still to be bought, picking
 * up, dragging and dropping a placed building, and showing construction, upgrade and recovery
 * effects. Init (for a Building) or InitWithTemplate (for a bare template) must run first; they
 * read shared objects from a parameter dictionary and set Initialized, and Update does nothing
 * until then. NGUI listeners feed presses, drags and clicks, while Update polls the pointer to
 * move DragObjectPlace and turns its local position back into row-major cell ids. Events on the
 * Building model start construction views or replace this view with the next level's prefab.
 */
namespace Assets.game.views.Builder.Buildings
{
	using Assets.AssetLib;
	using assets.framework.core.events;
	using Assets.framework.models.buildings;
	using assets.framework.models.buildings.levels;
	using Assets.framework.models.heroes;
	using Assets.framework.models.heroes.levels;
	using Assets.framework.models.map;
	using Assets.framework.models.requirement;
	using Assets.game.Components;
	using Assets.game.logger;
	using Assets.game.match3.model;
	using Assets.game.modelsView.buildings;
	using Assets.game.modelsView.buildings.levels;
	using Assets.game.modelsView.content;
	using Assets.game.stateManager;
	using Assets.game.views.Buttons;
	using Assets.game.views.Field;
	using Assets.game.views.Field.AnimationViews;
	using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
	using Assets.game.views.Inventory;
	using Assets.game.views.Widgets;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Base view for a grid building; subclasses extend it through HideHud, OnSetObject, OnUpdate,
	/// CreateHUDView and the prepare methods. Cell ids are row-major with SizeMap[0] columns, so on
	/// a map 10 columns wide cell 23 is row 2, column 3.
	/// </summary>
	public class UiBuildingView : MonoBehaviour
	{
		public SpriteRenderer SpriteBuilding;

		public SpriteRenderer SpriteDoor;

		public GameObject TopPanelPlace;

		public GameObject BottomPanelPlace;

		public GameObject ParticlePlace;

		public UIDragObject DragObject;

		public TiltObject tiltObject;

		public GameObject UiAllowUpdateBuildingPlacer;

		public UiBuildingUpgradeSign UpgradeSign;

		/// <summary>
		/// Cells the building occupies while it is arranged in inventory mode. SetInventoryView
		/// copies them from Building.Cells, OnDragBuilding frees them when a drag starts, and
		/// OnPressItem rebuilds and marks them busy when the building is dropped on a cell.
		/// </summary>
		public List<int> InventoryCells = new List<int>();

		/// <summary>
		/// Top-left cell of the footprint. During a drag it follows the pointer through
		/// GetCurrentCellId even over busy cells, so it is not guaranteed to be placeable.
		/// </summary>
		public int CurrentCellId;
	    /// <summary>
	    /// Last CurrentCellId whose footprint passed CheckCellsIsFree. Quick-drag and inventory
	    /// releases land here, so the building snaps back to the last free spot; in inventory mode
	    /// a negative value sends it back to the inventory on release.
	    /// </summary>
	    public int ValidCellId;
		/// <summary>
		/// Cell stored by AcceptBuildingOnQuickDrag. FillBuildingBorders anchors the highlight here
		/// while it is above zero and no drag is running; SetInventoryMode(false) resets it to zero
		/// so CurrentCellId is used again.
		/// </summary>
		public int NewCellId;

		public BuildingObjectView ObjectView;

		/// <summary>
		/// Raised by SetSpritesOrder each time the building lifts off; OnUpgradeCompleted copies it
		/// to the replacement view so listeners keep working after an upgrade.
		/// </summary>
		public Action<UiBuildingView> OnAirStarted;

		/// <summary>
		/// While true, a selected building is dragged directly and accepted on release;
		/// AcceptBuilding(true) turns it off, after which moves go through the accept and cancel
		/// panel and the press timer in PressedOnUpdate.
		/// </summary>
		protected bool QuickDrag = true;

		protected SpriteRenderer SpriteColor;

		protected SpriteRenderer FlagColor;

		protected StateManager StateManager;

		protected UiInventoryView InventoryView;

		/// <summary>
		/// Size of builder map "0" as [columns, rows]; every cell-id formula in this class divides
		/// or multiplies by SizeMap[0].
		/// </summary>
		protected IList<int> SizeMap;

		protected UiBuildingResourceTooltipView UiBuildingResourceTooltipView;

		protected List<UiBuilderCellView> Cells;

		protected bool IsDrag;

		/// <summary>
		/// Presses on these objects count as presses on this building; CheckClick treats a press
		/// anywhere else as a click away that hides the HUD.
		/// </summary>
		protected List<GameObject> DisableClickGameObjects;

		protected Dictionary<string, GameObject> ResourceViews;

		/// <summary>
		/// Map from model building to its view, shared with UiBuilderView and the other building
		/// views. OnUpgradeCompleted overwrites this building's entry with the new view before
		/// destroying this one.
		/// </summary>
		protected Dictionary<Building, UiBuildingView> Buildings;

		/// <summary>
		/// Each renderer's authored sorting order, captured once, so row offsets are always added
		/// to the base value instead of piling up on every lift and landing.
		/// </summary>
		protected Dictionary<Renderer, int> InitialSortingOrder;

		/// <summary>
		/// Authored sorting orders of the scaffold's renderers, filled by CreateConstructionObject;
		/// SortConstructionObjectSprites does nothing while this is null.
		/// </summary>
		protected Dictionary<Renderer, int> InitialSortingOrderConstructionObject;

		protected AnimationView FxArrowUpAnimation;

		/// <summary>
		/// Copied from UiBuilderView.BuildingsClickLocked at init and changed by LockClick; when
		/// true, clicks do not select and Update skips the pick and quick-drag logic.
		/// </summary>
		protected bool IsClickLocked;

		protected bool Initialized;

		/// <summary>
		/// True while the building is lifted. It forces the top sorting offset and makes
		/// PaintCellsOnUpdate refresh the highlight every frame.
		/// </summary>
		protected bool OnAir;

		protected GameObject DragObjectPlace;

		/// <summary>
		/// While true, LockToMouseOnUpdate moves DragObjectPlace with the pointer each frame and
		/// Update skips everything else; it is set when a drag begins under a held button and
		/// cleared on release.
		/// </summary>
		protected bool LockToMouse;
	    private bool _isSelected;

		private GameObject _arrowPointer;

		private UIRoot _uiRoot;

		/// <summary>
		/// Footprint [width, height] in cells, taken from the Building in Init or from the template
		/// in InitWithTemplate.
		/// </summary>
		private IList<int> _sizeBuilding;

		private int _sizeCell;

		private readonly Color _cellFreeColor = new Color(0f, 1f, 0f);

		private readonly Color _cellBusyColor = new Color(1f, 0f, 0f);

		/// <summary>
		/// Local position of DragObjectPlace's parent; its x is subtracted from converted pointer
		/// coordinates so they match DragObjectPlace's local space.
		/// </summary>
		private Vector3 _dragContentOffset;

		/// <summary>
		/// Offset between DragObjectPlace and the pointer at pick-up, added back each frame in
		/// LockToMouseOnUpdate so the grabbed point stays under the finger instead of jumping to
		/// the centre.
		/// </summary>
		private Vector3 _dragContentInitDiff;

		/// <summary>
		/// Cells the map reports busy for this building, fetched when a drag starts. While it is
		/// null, CheckCellsIsFree reports every footprint free outside inventory mode.
		/// </summary>
		private List<int> _busyCells;

		private UiDraggableToolPanelView _uiDraggableToolPanelView;

		private UiConstructionView _uiConstructionView;

		private AnimationView _fxDirt;

		private AnimationView _fxSmoke;

		private UiDraggableToolPanelView _uiBuyPanel;

		private GameObject _fxFinishUpgradeFirework;

		private GameObject _fxFinishUpgradeConfetti;

		/// <summary>
		/// Seconds the current press has been held, accumulated by PressedOnUpdate: past 0.15 the
		/// arrow effect plays, past 0.5 the building is picked up.
		/// </summary>
		private double _time;

		/// <summary>
		/// Drag distance summed until its length passes 20, so small finger jitter during a tap
		/// does not start a drag.
		/// </summary>
		private Vector2 _deltaSum = Vector2.zero;

		/// <summary>
		/// Seconds left until UpdateUpgradeSign checks the upgrade conditions again; reset to 1
		/// after each check.
		/// </summary>
		private float _upgradeSignRefreshCounter;

		/// <summary>
		/// Footprint outline, shared by highlighter name through
		/// UiBuilderView.BuildingHighlighters, so one instance per name is reparented from building
		/// to building.
		/// </summary>
		private ZoneHighlighterController _cellHighlighter;

		private bool _pressed;

		private bool _isAnimationPlaying;

		/// <summary>
		/// Set once the finished construction has been confirmed or played out, so further clicks
		/// and presses do not confirm it a second time.
		/// </summary>
		private bool _isConstructionConfirmed;

		private bool _colliderUpscaled;

		private SpringPositionTotemRush _springController;

		private UiBuildingViewRecoverDamage _damageObjController;

		private Animator _animator;

		/// <summary>
		/// Unclamped cell under the building from GetAllCurrentCellId, -1 when off the grid; an
		/// inventory drop hides the drop target only when this is above zero.
		/// </summary>
		private int _allCurrentCellId;

		private UiBuildingViewRecoveringBar _recoverViewProgress;

		/// <summary>
		/// Collider size captured at init; IsSelected and every landing scale or reset from this
		/// value.
		/// </summary>
		private Vector3 _collSize;

		private BoxCollider _collider;

		/// <summary>
		/// True from the start of RecoverBuildingCoroutine until its final fade has ended.
		/// </summary>
		public bool RecoverInProgress
		{
			get;
			protected set;
		}

		public BuildingTemplate BuildingTemplate
		{
			get;
			protected set;
		}

		public BuildingView BuildingView
		{
			get;
			protected set;
		}

		public Building Building
		{
			get;
			protected set;
		}

		public GameObject ConstructionObject
		{
			get;
			protected set;
		}

		public bool InventoryMode
		{
			get;
			protected set;
		}

		public bool CancelMultiplyBuild
		{
			get;
			set;
		}

		/// <summary>
		/// Selecting scales the drag collider by 1.5 from its captured size, so a collider 100 wide
		/// becomes 150; deselecting restores 100.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return this._isSelected;
			}
			set
			{
				this._isSelected = value;
				this._collider.size = this._collSize * (!this._isSelected ? 1f : 1.5f);
			}
		}

		public UiBuildingButtonsHud UiBuildingButtonsHudView
		{
			get;
			protected set;
		}

		public UiBuildingNameView UiBuildingNameView
		{
			get;
			protected set;
		}

		public bool IsFriend
		{
			get;
			protected set;
		}

		public Dictionary<string, string> UnlockedBuildingsOnUpgrade
		{
			get;
			protected set;
		}

		public List<string> UnlockedNewBuildingsOnUpgrade
		{
			get;
			protected set;
		}

		public UiBuilderView UiBuilderView
		{
			get;
			protected set;
		}

		/// <summary>
		/// Sets up a template that is still to be bought while the player chooses its place.
		/// Building stays null, so Update routes to OnUpdate and the buy panel is used instead of
		/// the move panel. The keys buildingTemplate, uiBuilderView, buildings, currentCellId,
		/// dragObjectPlace and cells must be present or the indexer throws; lockToMouse is optional
		/// and defaults to false.
		/// </summary>
		public void InitWithTemplate(StateManager stateManager, Dictionary<string, object> param)
		{
			this.StateManager = stateManager;
			this._collider = this.DragObject.GetComponent<BoxCollider>();
			this._collSize = this._collider.size;
			this.BuildingTemplate = (BuildingTemplate)param["buildingTemplate"];
			this.UiBuilderView = (UiBuilderView)param["uiBuilderView"];
			this.Buildings = (Dictionary<Building, UiBuildingView>)param["buildings"];
			this.CurrentCellId = (int)param["currentCellId"];
			this.DragObjectPlace = (GameObject)param["dragObjectPlace"];
			this.Cells = (List<UiBuilderCellView>)param["cells"];
			this.LockToMouse = (param.ContainsKey("lockToMouse") && (bool)param["lockToMouse"]);
			this.IsClickLocked = this.UiBuilderView.BuildingsClickLocked;
			// The first UIRoot supplies the scale used when pointer coordinates are converted in
			// OnCreateDraggableObject and LockToMouseOnUpdate.
			this._uiRoot = UIRoot.list[0];
			this._animator = base.GetComponent<Animator>();
			ElementView component = base.GetComponent<ElementView>();
			if (component != null)
			{
				component.SpecialDestroy();
			}
			this.SizeMap = this.StateManager.Player.BuilderMaps["0"].Size;
			this._sizeCell = this.StateManager.Views.BuilderMapsView["0"].SizeCell;
			this._sizeBuilding = this.BuildingTemplate.Size;
			this._dragContentOffset = this.DragObjectPlace.transform.parent.localPosition;
			this._springController = this.DragObjectPlace.GetComponent<SpringPositionTotemRush>();
			// With lockToMouse the pointer drives the position directly, so the spring is switched
			// off to keep it from pulling the building back toward a cell.
			if (this.LockToMouse)
			{
				this._springController.enabled = false;
			}
			// Every child renderer, inactive ones included, moves to the Element sorting layer and
			// has its authored order recorded; the children named Color and Flag are kept for
			// tinting.
			this.InitialSortingOrder = new Dictionary<Renderer, int>();
			Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Renderer renderer = componentsInChildren[i];
				this.InitialSortingOrder[renderer] = renderer.sortingOrder;
				renderer.sortingLayerName = "Element";
				if (renderer.gameObject.name == "Color")
				{
					this.SpriteColor = (renderer as SpriteRenderer);
				}
				if (renderer.gameObject.name == "Flag")
				{
					// The flag gets its own material copy before its colour is set.
					renderer.material = new Material(renderer.material);
					this.FlagColor = (renderer as SpriteRenderer);
				}
			}
			this.InstantiateDraggableBuyPanel();
			UIEventListener uIEventListener = UIEventListener.Get(this.DragObject.gameObject);
			uIEventListener.onClickCustom = new UIEventListener.VoidDelegate(this.OnClickBuilding);
			// A friend's view only receives clicks; press and drag handlers are attached for the
			// owner only.
			if (!this.IsFriend)
			{
				uIEventListener.onPress = new UIEventListener.BoolDelegate(this.OnPressItem);
				uIEventListener.onDrag = new UIEventListener.VectorDelegate(this.OnDragBuilding);
			}
			if (this.SpriteColor != null)
			{
				this.SpriteColor.color = new Color(0.29411766f, 0.7921569f, 1f);
			}
			if (this.FlagColor != null)
			{
				this.FlagColor.color = new Color(0.29411766f, 0.7921569f, 1f);
			}
			// The other buildings hide their HUDs while this one is being placed;
			// CancelBuyButtonClick and OnLandingEnd show them again.
			foreach (UiBuildingView current in this.Buildings.Values)
			{
				current.HideHud(true);
			}
			// Shows the footprint highlight for the starting cell at once, with the free or busy
			// colour applied.
			this.FillBuildingBorders(true);
			this.Initialized = true;
		}

		/// <summary>
		/// Sets up the view of an existing Building. Besides the keys InitWithTemplate uses it
		/// needs building, resourceViews and buildingView, and takes the cell from Building.Cells
		/// instead of currentCellId. It subscribes to five model events that OnDestroyed detaches,
		/// builds the HUD and effects, and applies the row-based sorting; it must run before
		/// SetInventoryView or any input reaches the view.
		/// </summary>
		public virtual void Init(StateManager stateManager, Dictionary<string, object> param)
		{
			this.StateManager = stateManager;
			this._collider = this.DragObject.GetComponent<BoxCollider>();
			this._collSize = this._collider.size;
			this.BuildingTemplate = (BuildingTemplate)param["buildingTemplate"];
			this.UiBuilderView = (UiBuilderView)param["uiBuilderView"];
			this.Buildings = (Dictionary<Building, UiBuildingView>)param["buildings"];
			this.Building = (Building)param["building"];
			this.ResourceViews = (Dictionary<string, GameObject>)param["resourceViews"];
			this.BuildingView = (BuildingView)param["buildingView"];
			this.DragObjectPlace = (GameObject)param["dragObjectPlace"];
			this.Cells = (List<UiBuilderCellView>)param["cells"];
			this.LockToMouse = (param.ContainsKey("lockToMouse") && (bool)param["lockToMouse"]);
			this.IsClickLocked = this.UiBuilderView.BuildingsClickLocked;
			this._animator = base.GetComponent<Animator>();
			this.SizeMap = this.StateManager.Player.BuilderMaps["0"].Size;
			this._sizeCell = this.StateManager.Views.BuilderMapsView["0"].SizeCell;
			this._sizeBuilding = this.Building.Size;
			this._dragContentOffset = this.DragObjectPlace.transform.parent.localPosition;
			// Placement record sent to BuilderMap.Place by AcceptBuilding; CellId -1 marks a
			// building that has no cells on the grid yet.
			this.ObjectView = new BuildingObjectView
			{
				Building = this.Building,
				Template = this.BuildingTemplate,
				CellId = ((this.Building.Cells.Count > 0) ? this.Building.Cells[0] : -1)
			};
			// Instant upgrades and normal completion share OnUpgradeCompleted, and upgrade start
			// and purchase share OnUpgradeStarted; each Attach here has a matching Detach in
			// OnDestroyed.
			this.Building.Event.Attach(Building.BuildingEvent.upgrade_instant, new Action<CoreParams, IModelParams>(this.OnUpgradeCompleted), "*UiBuildingView -> Init");
			this.Building.Event.Attach(Building.BuildingEvent.upgrade_started, new Action<CoreParams, IModelParams>(this.OnUpgradeStarted), "*UiBuildingView -> Init");
			this.Building.Event.Attach(Building.BuildingEvent.buy, new Action<CoreParams, IModelParams>(this.OnUpgradeStarted), "*UiBuildingView -> Init");
			this.Building.Event.Attach(Building.BuildingEvent.upgrade_completed, new Action<CoreParams, IModelParams>(this.OnUpgradeCompleted), "*UiBuildingView -> Init");
			this.Building.Event.Attach(Building.BuildingEvent.removed, new Action<CoreParams, IModelParams>(this.OnBuildingRemoved), "*UiBuilderView -> Init");
			UIEventListener uIEventListener = UIEventListener.Get(this.DragObject.gameObject);
			uIEventListener.onClick = new UIEventListener.VoidDelegate(this.OnClickBuilding);
			uIEventListener.onPress = new UIEventListener.BoolDelegate(this.OnPressItem);
			uIEventListener.onDrag = new UIEventListener.VectorDelegate(this.OnDragBuilding);
			this._springController = this.DragObjectPlace.GetComponent<SpringPositionTotemRush>();
			this.InstantiateDraggablePanel();
			// Only prefabs with a ParticlePlace get the dirt, smoke and arrow effects;
			// OnTurnOffStart and OnLandingEnd play _fxDirt and _fxSmoke, which exist only when
			// this branch ran.
			if (this.ParticlePlace != null)
			{
				this._fxDirt = this.StateManager.Display.AddChild(this.ParticlePlace, "fx_dirt", false, false, null).GetComponent<AnimationView>();
				this._fxDirt.Init(this.StateManager, null);
				this._fxSmoke = this.StateManager.Display.AddChild(this.ParticlePlace, "fx_drop_smoke", false, false, null).GetComponent<AnimationView>();
				this._fxSmoke.Init(this.StateManager, null);
				// Footprints wider than two cells get smoke scaled by 1.5.
				if (this.Building.Size[0] > 2)
				{
					this._fxSmoke.transform.localScale = Vector3.one * 1.5f;
				}
				GameObject content = this.StateManager.Display.LoadPrefab("fx_arrow_up", false, null);
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(content);
				gameObject.transform.parent = this.TopPanelPlace.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				this.FxArrowUpAnimation = gameObject.GetComponent<AnimationView>();
				this.FxArrowUpAnimation.Init(this.StateManager, null);
				this.FxArrowUpAnimation.transform.localPosition += new Vector3(0f, 10f);
			}
			// DragObject stays disabled until OnCreateDraggableObject enables it for a drag.
			this.DragObject.target = this.DragObjectPlace.transform;
			this.DragObject.enabled = false;
			this.DisableClickGameObjects = new List<GameObject>();
			// CreateHUDView must run before the list below is built, because the list reads the
			// HUD's buttons.
			this.CreateHUDView();
			// Presses on the building, its HUD and the move panel's buttons count as inside; any
			// other press is a click away for CheckClick.
			this.DisableClickGameObjects.AddRange(new List<GameObject>
			{
				this.DragObject.gameObject,
				this.UiBuildingButtonsHudView.InfoButton.gameObject,
				this.UiBuildingButtonsHudView.gameObject,
				this._uiDraggableToolPanelView.AcceptButton.gameObject,
				this._uiDraggableToolPanelView.CancelButton.gameObject
			});
			// Optional HUD buttons are added only when the HUD prefab has them.
			if (this.UiBuildingButtonsHudView.UpgradeButton != null)
			{
				this.DisableClickGameObjects.Add(this.UiBuildingButtonsHudView.UpgradeButton.gameObject);
			}
			if (this.UiBuildingButtonsHudView.InstantUpgradeButton != null)
			{
				this.DisableClickGameObjects.Add(this.UiBuildingButtonsHudView.InstantUpgradeButton.gameObject);
			}
			if (this.UiBuildingButtonsHudView.InfoInventoryButton != null)
			{
				this.DisableClickGameObjects.Add(this.UiBuildingButtonsHudView.InfoInventoryButton.gameObject);
			}
			if (this.UiBuildingButtonsHudView.MoveInventoryButton != null)
			{
				this.DisableClickGameObjects.Add(this.UiBuildingButtonsHudView.MoveInventoryButton.gameObject);
			}
			foreach (UiButtonController current in this.UiBuildingButtonsHudView.ActionButtons)
			{
				this.DisableClickGameObjects.Add(current.gameObject);
			}
			foreach (UiButtonController current2 in this.UiBuildingButtonsHudView.IllusionButtons)
			{
				this.DisableClickGameObjects.Add(current2.gameObject);
			}
			ElementView component = base.GetComponent<ElementView>();
			if (component != null)
			{
				component.SpecialDestroy();
			}
			// When the previous level's view handed over its scaffold and construction has already
			// ended, the scaffold is played out now instead of lingering.
			if (this.ConstructionObject != null && !this.Building.CheckIsUnderConstruction())
			{
				this.ConstructionOut();
			}
			// The upgrade sign is loaded under its placer and starts hidden; a friend's view
			// discards placer and sign, so UpdateUpgradeSign finds nothing to show.
			if (this.UiAllowUpdateBuildingPlacer != null)
			{
				this.UiAllowUpdateBuildingPlacer.transform.localPosition = new Vector3(-40f, -60f, 0f);
				this.UiAllowUpdateBuildingPlacer.SetActive(true);
				ContentView contentView = this.StateManager.Views.ContentsView["building_upgrade_sign"];
				GameObject original = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate(UnityEngine.Object obj)
				{
				}, false) as GameObject;
				this.UpgradeSign = NGUITools.AddChild(this.UiAllowUpdateBuildingPlacer, original).GetComponent<UiBuildingUpgradeSign>();
				this.UpgradeSign.InstantHide();
				if (this.IsFriend)
				{
					this.UiAllowUpdateBuildingPlacer.SetActive(false);
					this.UiAllowUpdateBuildingPlacer = null;
					this.UpgradeSign = null;
				}
			}
			// Authored orders are captured only when the map is empty, so values already recorded
			// keep their original base.
			if (this.InitialSortingOrder == null || this.InitialSortingOrder.Count == 0)
			{
				this.InitialSortingOrder = new Dictionary<Renderer, int>();
				Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>(true);
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					Renderer renderer = componentsInChildren[i];
					this.InitialSortingOrder[renderer] = renderer.sortingOrder;
				}
			}
			// On the grid, orders rise by 200 per row of the footprint's bottom edge: top-left
			// cell 23 on a 10-wide map with height 2 gives row 2 + 1 = 3 and adds 600, so
			// buildings lower on screen draw over those above.
			if (!this.InventoryMode)
			{
				if (this.Building.Cells.Count > 0)
				{
					this.CurrentCellId = this.Building.Cells[0];
					int num = this.Building.Size[1];
					int num2 = this.CurrentCellId / this.SizeMap[0] + (num - 1);
					foreach (KeyValuePair<Renderer, int> current3 in this.InitialSortingOrder)
					{
						Renderer key = current3.Key;
						key.sortingOrder = current3.Value + num2 * 200;
						if (key.gameObject.name == "Color")
						{
							this.SpriteColor = (key as SpriteRenderer);
						}
						if (key.gameObject.name == "Flag")
						{
							this.FlagColor = (key as SpriteRenderer);
						}
					}
				}
			}
			else
			{
				// In inventory mode the tilted visuals move to the UI layer and every order gains
				// a flat 2000, the same offset SetSpritesOrder gives a lifted building.
				int num3 = LayerMask.NameToLayer("UI");
				Renderer[] componentsInChildren2 = this.tiltObject.gameObject.GetComponentsInChildren<Renderer>(true);
				for (int j = 0; j < componentsInChildren2.Length; j++)
				{
					Renderer renderer2 = componentsInChildren2[j];
					renderer2.gameObject.layer = num3;
				}
				foreach (KeyValuePair<Renderer, int> current4 in this.InitialSortingOrder)
				{
					Renderer key2 = current4.Key;
					key2.sortingOrder = current4.Value + 2000;
					key2.sortingLayerName = "Element";
					if (key2.gameObject.name == "Color")
					{
						this.SpriteColor = (key2 as SpriteRenderer);
					}
					if (key2.gameObject.name == "Flag")
					{
						this.FlagColor = (key2 as SpriteRenderer);
					}
				}
			}
			if (this.SpriteColor != null)
			{
				this.SpriteColor.color = new Color(0.29411766f, 0.7921569f, 1f);
			}
			if (this.FlagColor != null)
			{
				this.FlagColor.color = new Color(0.29411766f, 0.7921569f, 1f);
			}
			// A building created in inventory mode starts lifted, with its footprint highlight
			// shown.
			if (this.InventoryMode)
			{
				this.OnAir = true;
				this.FillBuildingBorders(true);
			}
			// Reads Building.NextLevelId, so it must follow the Building assignment above.
			this.InitUnlockItems();
			this.Initialized = true;
		}

		/// <summary>
		/// Builds the accept and cancel move panel inside the asset load callback, parents it under
		/// TopPanelPlace and hides it; without a TopPanelPlace no panel is created.
		/// </summary>
		private void InstantiateDraggablePanel()
		{
			if (this.TopPanelPlace != null)
			{
				ContentView contentView = this.StateManager.Views.ContentsView["draggable_panel_view"];
				AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate(UnityEngine.Object prefab)
				{
					GameObject original = prefab as GameObject;
					this._uiDraggableToolPanelView = UnityEngine.Object.Instantiate<GameObject>(original).GetComponent<UiDraggableToolPanelView>();
					this.ChangeDraggablePanelParent(50);
					UIEventListener uIEventListener = UIEventListener.Get(this._uiDraggableToolPanelView.AcceptButton.gameObject);
					uIEventListener.onClickCustom = new UIEventListener.VoidDelegate(this.AcceptButtonClick);
					UIEventListener uIEventListener2 = UIEventListener.Get(this._uiDraggableToolPanelView.CancelButton.gameObject);
					uIEventListener2.onClickCustom = new UIEventListener.VoidDelegate(this.CancelButtonClick);
					this._uiDraggableToolPanelView.gameObject.SetActive(false);
				}, false);
			}
		}

		/// <summary>
		/// Reattaches the move panel under TopPanelPlace with unit scale and zero offset, then lets
		/// the panel position itself for cellId. It returns quietly while the panel does not exist
		/// yet; FillBuildingBorders calls it with the footprint's anchor cell.
		/// </summary>
		private void ChangeDraggablePanelParent(int cellId = 50)
		{
			if (this._uiDraggableToolPanelView == null)
			{
				return;
			}
			this._uiDraggableToolPanelView.transform.parent = this.TopPanelPlace.transform;
			this._uiDraggableToolPanelView.transform.localScale = Vector3.one;
			this._uiDraggableToolPanelView.transform.localPosition = Vector3.zero;
			this._uiDraggableToolPanelView.UpdatePosition(cellId);
		}

		/// <summary>
		/// Same as ChangeDraggablePanelParent, for the buy panel that InitWithTemplate creates.
		/// </summary>
		private void ChangeBuyPanelPosition(int cellId = 50)
		{
			if (this._uiBuyPanel == null)
			{
				return;
			}
			this._uiBuyPanel.transform.parent = this.TopPanelPlace.transform;
			this._uiBuyPanel.transform.localScale = Vector3.one;
			this._uiBuyPanel.transform.localPosition = Vector3.zero;
			this._uiBuyPanel.UpdatePosition(cellId);
		}

		/// <summary>
		/// Creates the buy panel from the same prefab as the move panel, wired to BuyButtonClick
		/// and CancelBuyButtonClick. Unlike InstantiateDraggablePanel it uses the asset returned by
		/// LoadAsset and leaves the callback empty.
		/// </summary>
		private void InstantiateDraggableBuyPanel()
		{
			if (this.TopPanelPlace != null)
			{
				ContentView contentView = this.StateManager.Views.ContentsView["draggable_panel_view"];
				GameObject original = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate(UnityEngine.Object obj)
				{
				}, false) as GameObject;
				this._uiBuyPanel = UnityEngine.Object.Instantiate<GameObject>(original).GetComponent<UiDraggableToolPanelView>();
				this.ChangeBuyPanelPosition(50);
				UIEventListener uIEventListener = UIEventListener.Get(this._uiBuyPanel.AcceptButton.gameObject);
				uIEventListener.onClickCustom = new UIEventListener.VoidDelegate(this.BuyButtonClick);
				UIEventListener uIEventListener2 = UIEventListener.Get(this._uiBuyPanel.CancelButton.gameObject);
				uIEventListener2.onClickCustom = new UIEventListener.VoidDelegate(this.CancelBuyButtonClick);
				this._uiBuyPanel.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Puts a tutorial arrow 35 units above the building sprite, destroying any earlier one
		/// first so repeated calls leave a single arrow.
		/// </summary>
		public void MarkBuilding()
		{
			if (this._arrowPointer != null)
			{
				UnityEngine.Object.Destroy(this._arrowPointer);
			}
			this._arrowPointer = this.StateManager.Display.AddChild(this.SpriteBuilding.gameObject, "tutorial_arrow_vertical", false, false, null);
			Vector3 localPosition = this._arrowPointer.transform.localPosition;
			localPosition.y += 35f;
			this._arrowPointer.transform.localPosition = localPosition;
		}

		/// <summary>
		/// Removes the tutorial arrow and reports whether there was one to remove.
		/// </summary>
		public bool UnmarkBuilding()
		{
			bool flag = false;
			if (this._arrowPointer != null)
			{
				flag = true;
				UnityEngine.Object.Destroy(this._arrowPointer);
				this._arrowPointer = null;
			}
			return flag;
		}

		/// <summary>
		/// Fills two lookups of what the next upgrade unlocks. UnlockedNewBuildingsOnUpgrade gets
		/// each template key whose own requirement, directly or as an item of a select requirement,
		/// names this template at Building.NextLevelId(); a key matching both ways is added twice.
		/// UnlockedBuildingsOnUpgrade maps a template key to the lowest level key whose level
		/// requirement names this template's next level.
		/// </summary>
		private void InitUnlockItems()
		{
			this.UnlockedBuildingsOnUpgrade = new Dictionary<string, string>();
			this.UnlockedNewBuildingsOnUpgrade = new List<string>();
			foreach (KeyValuePair<string, BuildingTemplate> current in this.StateManager.Player.BuilderMaps["0"].Buildings)
			{
				SelectRequirement selectRequirement = current.Value.Requirement.GetRequirement<SelectRequirement>() as SelectRequirement;
				if (selectRequirement != null)
				{
					foreach (string current2 in selectRequirement.Requirements.Dictionary.Keys)
					{
						BuildingLevelRequirement buildingLevelRequirement = selectRequirement.GetItem(current2) as BuildingLevelRequirement;
						if (buildingLevelRequirement != null)
						{
							BuildingTemplate result = buildingLevelRequirement.Path.PathResult.GetResult<BuildingTemplate>();
							if (result == this.BuildingTemplate && buildingLevelRequirement.LevelId == this.Building.NextLevelId())
							{
								this.UnlockedNewBuildingsOnUpgrade.Add(current.Key);
							}
						}
					}
				}
				BuildingLevelRequirement buildingLevelRequirement2 = current.Value.Requirement.GetRequirement<BuildingLevelRequirement>() as BuildingLevelRequirement;
				if (buildingLevelRequirement2 != null)
				{
					BuildingTemplate result2 = buildingLevelRequirement2.Path.PathResult.GetResult<BuildingTemplate>();
					if (result2 == this.BuildingTemplate && buildingLevelRequirement2.LevelId == this.Building.NextLevelId())
					{
						this.UnlockedNewBuildingsOnUpgrade.Add(current.Key);
					}
				}
				// Levels of every template are scanned, so one template can record at most one
				// level here, the smallest that matches.
				foreach (string current3 in current.Value.Levels.GetKeys())
				{
					Level level = current.Value.Levels[current3];
					BuildingLevelRequirement buildingLevelRequirement3 = level.Requirement.GetRequirement<BuildingLevelRequirement>() as BuildingLevelRequirement;
					if (buildingLevelRequirement3 != null)
					{
						BuildingTemplate result3 = buildingLevelRequirement3.Path.PathResult.GetResult<BuildingTemplate>();
						if (result3 == this.BuildingTemplate && string.CompareOrdinal(buildingLevelRequirement3.LevelId, this.Building.NextLevelId()) == 0)
						{
							// For an existing key the smaller level wins: levels "3" then "1"
							// leave "1". A stored value that does not parse as an integer is kept.
							if (this.UnlockedBuildingsOnUpgrade.ContainsKey(current.Key))
							{
								int unlockedLevel = -1;
								if (int.TryParse(this.UnlockedBuildingsOnUpgrade[current.Key], out unlockedLevel) && unlockedLevel > int.Parse(current3))
								{
									this.UnlockedBuildingsOnUpgrade[current.Key] = current3;
								}
							}
							else
							{
								this.UnlockedBuildingsOnUpgrade[current.Key] = current3;
							}
						}
					}
				}
			}
			// For the heroes tavern, a hero whose own requirement fails and names the next level
			// maps to "0"; an unlocked hero maps to the key of its level that the next tavern
			// level unlocks, the last match winning. With no next level nothing is added.
			if (this.BuildingTemplate.Id == "heroes_tavern")
			{
				string nextLevelId = this.Building.NextLevelId();
				if (nextLevelId == null)
				{
					return;
				}
				foreach (KeyValuePair<string, Hero> current4 in this.StateManager.Player.Heroes)
				{
					if (!current4.Value.Requirement.Check())
					{
						BuildingLevelRequirement buildingLevelRequirement4 = current4.Value.Requirement.GetRequirement<BuildingLevelRequirement>() as BuildingLevelRequirement;
						if (buildingLevelRequirement4 != null && buildingLevelRequirement4.LevelId == nextLevelId)
						{
							this.UnlockedBuildingsOnUpgrade[current4.Key] = "0";
						}
					}
					else
					{
						foreach (KeyValuePair<string, HeroLevel> current5 in current4.Value.Levels)
						{
							BuildingLevelRequirement buildingLevelRequirement5 = current5.Value.Requirement.GetRequirement<BuildingLevelRequirement>() as BuildingLevelRequirement;
							if (buildingLevelRequirement5 != null && buildingLevelRequirement5.LevelId == nextLevelId)
							{
								this.UnlockedBuildingsOnUpgrade[current4.Key] = current5.Key;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts the recovery sequence on this component; the default wait before healing is 1.5
		/// seconds.
		/// </summary>
		public virtual void RecoverBuilding(float yieldTime = 1.5f)
		{
			base.StartCoroutine(this.RecoverBuildingCoroutine(yieldTime));
		}

		/// <summary>
		/// Shows damage and heals it on a fixed timeline: yieldTime, then until no dialog is open,
		/// a random 0.1 to 0.5 s pause, a 12 s progress bar, and after 9 s a 3 s fade, so bar and
		/// fade end together. With the default 1.5 s and no dialog the run takes 13.6 to 14 s.
		/// </summary>
		private IEnumerator RecoverBuildingCoroutine(float yieldTime = 1.5f)
		{
			this.RecoverInProgress = true;
			this._damageObjController = null;
			if (this.BuildingView.DamagePrefabs != null && this.BuildingView.DamagePrefabs.Count > 0)
			{
				// One damage prefab is picked at random from the BuildingView's list.
				ContentView viewDescription = this.StateManager.Views.ContentsView[this.BuildingView.DamagePrefabs[UnityEngine.Random.Range(0, this.BuildingView.DamagePrefabs.Count)]];
				GameObject viewPrefab = AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source, typeof(GameObject), delegate(UnityEngine.Object prefab)
				{
				}, false) as GameObject;
				// The overlay goes under tiltObject when there is one, so it tilts with the
				// building.
				GameObject damageObj = NGUITools.AddChild((!(this.tiltObject != null)) ? base.gameObject : this.tiltObject.gameObject, viewPrefab);
				this._damageObjController = damageObj.GetComponent<UiBuildingViewRecoverDamage>();
				// The overlay is sorted at the footprint's bottom row with the same formula Init
				// uses; this reads Building.Cells[0], so the building must be placed.
				this.CurrentCellId = this.Building.Cells[0];
				int height = this.Building.Size[1];
				int row = this.CurrentCellId / this.SizeMap[0] + height - 1;
				if (this._damageObjController != null)
				{
					this._damageObjController.Init(this.StateManager);
					this._damageObjController.Sort(row, true, -1);
					damageObj.transform.position = base.transform.position;
				}
			}
			// Damage sprites inside the prefab are found by a name containing Damage, inactive
			// ones included, and shown.
			SpriteRenderer[] childSprites = base.GetComponentsInChildren<SpriteRenderer>(true);
			List<SpriteRenderer> damageSprites = new List<SpriteRenderer>();
			foreach (SpriteRenderer childSprite in childSprites)
			{
				if (childSprite.name.Contains("Damage"))
				{
					damageSprites.Add(childSprite);
				}
			}
			foreach (SpriteRenderer damSprite in damageSprites)
			{
				damSprite.gameObject.SetActive(true);
				damSprite.enabled = true;
			}
			yield return new WaitForSeconds(yieldTime);
			while (this.StateManager.Display.CurrentDialog != null)
			{
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.5f));
			// Fences get no progress bar; the rest of the timeline still runs.
			if (!(this is UiFenceBuildingView))
			{
				this._recoverViewProgress = this.StateManager.Display.AddChild(this.UiBuilderView.HpHUDPanel, "recover_building_view", true, false, null).GetComponent<UiBuildingViewRecoveringBar>();
				this._recoverViewProgress.transform.position = this.TopPanelPlace.transform.position;
				this._recoverViewProgress.StartAnimation(12f);
			}
			yield return new WaitForSeconds(9f);
			// The sprite fade runs in parallel with the overlay's own 3 s fade.
			base.StartCoroutine(this.FadeOutDamageCoroutine(3f, damageSprites));
			if (this._damageObjController != null)
			{
				this._damageObjController.FadeOut(3f);
			}
			yield return new WaitForSeconds(3f);
			this.RecoverInProgress = false;
			yield break;
		}

		/// <summary>
		/// Lowers each sprite's starting alpha linearly to zero over time seconds, then deactivates
		/// the sprites. With time 3, a sprite starting at alpha 0.8 is at 0.4 when 1.5 s remain.
		/// The last frame inside the loop still has a small positive alpha; hiding follows right
		/// after.
		/// </summary>
		private IEnumerator FadeOutDamageCoroutine(float time, List<SpriteRenderer> damageSprites)
		{
			float currentTime = time;
			List<float> sourceAlphaList = new List<float>();
			foreach (SpriteRenderer damageSprite in damageSprites)
			{
				sourceAlphaList.Add(damageSprite.color.a);
			}
			while (currentTime > 0f)
			{
				float currAlpha = currentTime / time;
				for (int i = 0; i < damageSprites.Count; i++)
				{
					SpriteRenderer damSprite = damageSprites[i];
					Color currColor = damSprite.color;
					currColor.a = currAlpha * sourceAlphaList[i];
					damSprite.color = currColor;
				}
				currentTime -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			foreach (SpriteRenderer damSprite2 in damageSprites)
			{
				damSprite2.gameObject.SetActive(false);
				damSprite2.enabled = false;
			}
			yield break;
		}

		/// <summary>
		/// Starts a drag once the finger has moved far enough. It acts only for a selected
		/// quick-drag building or in inventory mode, and not while the building is missing, under
		/// construction, almost completed, or while DragObjectPlace holds another object. Deltas
		/// add up until their length passes 20: three moves of (8, 0) make 24 and start the drag.
		/// </summary>
		private void OnDragBuilding(GameObject go, Vector2 delta)
		{
			if (this.IsFriend)
			{
				return;
			}
			// Any drag removes the recovery progress bar.
			if (this._recoverViewProgress != null)
			{
				UnityEngine.Object.Destroy(this._recoverViewProgress.gameObject);
			}
			this._recoverViewProgress = null;
			if ((this.QuickDrag && this.IsSelected) || this.InventoryMode)
			{
				if (this.Building == null || this.Building.CheckIsUnderConstruction() || this.Building.CheckAlmostCompleted() || (!NGUITools.IsChild(this.DragObjectPlace.transform, base.transform) && this.DragObjectPlace.transform.childCount != 0))
				{
					return;
				}
				if (!this.IsDrag)
				{
					this._deltaSum += delta;
				}
				if (this._deltaSum.magnitude > 20f && !this.IsDrag)
				{
					if (this.QuickDrag && this.UiBuildingButtonsHudView.IsShowing)
					{
						this.UiBuildingButtonsHudView.Hide();
					}
					// Inventory cells are freed before the lift so the building's own footprint
					// does not count as busy while it moves.
					foreach (int current in this.InventoryCells)
					{
						this.Cells[current].IsBusy = false;
					}
					this._deltaSum = Vector2.zero;
					this.SetObjects(true);
					this.OnCreateDraggableObject();
					return;
				}
			}
			else if (this._springController.enabled)
			{
				this._springController.enabled = false;
			}
		}

		/// <summary>
		/// In inventory mode, hooks OnDropItem to the inventory's drop target, cycles DragObject
		/// off and on, and copies the model cells into InventoryCells. Otherwise the hook is
		/// removed; removal matches the delegate by target and method, so it undoes an earlier
		/// subscription.
		/// </summary>
		public void SetInventoryView(UiInventoryView inventoryView)
		{
			this.InventoryView = inventoryView;
			if (this.InventoryMode)
			{
				UIEventListener.Get(this.InventoryView.DropObject).onDrop += new UIEventListener.ObjectDelegate(this.OnDropItem);
				this.DragObject.enabled = false;
				this.DragObject.enabled = true;
				this.InventoryCells.Clear();
				this.InventoryCells.AddRange(this.Building.Cells);
				return;
			}
			UIEventListener.Get(this.InventoryView.DropObject).onDrop -= new UIEventListener.ObjectDelegate(this.OnDropItem);
		}

		/// <summary>
		/// Switches inventory mode and the construction view with it. Leaving the mode resets
		/// NewCellId to zero so the highlight falls back to CurrentCellId.
		/// </summary>
		public virtual void SetInventoryMode(bool enable)
		{
			this.InventoryMode = enable;
			if (this._uiConstructionView != null)
			{
				this._uiConstructionView.EnableView(!enable);
			}
			this.SetDragCamera(!enable, true);
			if (!enable)
			{
				this.NewCellId = 0;
			}
		}

		/// <summary>
		/// No-op in the base view. It is called with true on every building while one is being
		/// placed or picked up, and with false once that ends.
		/// </summary>
		public virtual void HideHud(bool enable)
		{
		}

		public void SetFriend(bool isFriend)
		{
			this.IsFriend = isFriend;
		}

		/// <summary>
		/// Creates the buttons HUD under TopPanelPlace and the name label. The HUD receives
		/// template, building, this view, the friend flag and the first cell or -1 as a positional
		/// array. It reads Building, so only Init calls it.
		/// </summary>
		protected virtual void CreateHUDView()
		{
			GameObject content = this.StateManager.Display.LoadPrefab("UIBuildingButtonsHud", false, null);
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(content);
			gameObject.transform.parent = this.TopPanelPlace.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			this.UiBuildingButtonsHudView = gameObject.GetComponent<UiBuildingButtonsHud>();
			this.UiBuildingButtonsHudView.Init(this.StateManager, new object[]
			{
				this.BuildingTemplate,
				this.Building,
				this,
				this.IsFriend,
				(this.Building.Cells.Count > 0) ? this.Building.Cells[0] : -1
			});
			this.CreateBuildingName();
		}

		/// <summary>
		/// Creates the name label under BottomPanelPlace, 28 units up, hidden. The level label is
		/// off for a building at level "0" with no next level; otherwise it shows the id plus one,
		/// so level "2" reads as 3.
		/// </summary>
		public void CreateBuildingName()
		{
			GameObject content = this.StateManager.Display.LoadPrefab("building_name_view", false, null);
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(content);
			gameObject.transform.parent = this.BottomPanelPlace.transform;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = new Vector3(0f, 28f, 0f);
			this.UiBuildingNameView = gameObject.GetComponent<UiBuildingNameView>();
			this.UiBuildingNameView.NameLabel.text = Localization.Get(this.BuildingView.Name, string.Empty);
			if (this.Building.NextLevelId() == null && this.Building.Level.Id == "0")
			{
				this.UiBuildingNameView.LevelLabel.enabled = false;
			}
			else
			{
				this.UiBuildingNameView.LevelLabel.text = Localization.Get("ui-level", string.Empty) + " " + (int.Parse(this.Building.Level.Id) + 1);
			}
			this.UiBuildingNameView.gameObject.SetActive(false);
		}

		/// <summary>
		/// True only when a next level exists, the building may upgrade to it, and its price and
		/// requirement both pass; a null level id short-circuits before the Levels lookup.
		/// </summary>
		private bool CheckAllowUpgrade()
		{
			string text = this.Building.NextLevelId();
			return text != null && this.Building.CheckUpgrade(text) && this.Building.Levels[text].Price.Check() && this.Building.Levels[text].Requirement.Check();
		}

		/// <summary>
		/// Plays the floating animation, lifts the building and makes it draggable at once, without
		/// the press timer.
		/// </summary>
		public void EnableDrag()
		{
			base.GetComponent<Animator>().Play("Building_Floating");
			this.SetObjects(true);
			this.OnCreateDraggableObject();
		}

		/// <summary>
		/// Buys the template at CurrentCellId and hides the buy panel; in a tutorial the placed
		/// condition is skipped and the cell's highlight removed first.
		/// </summary>
		public void BuyButtonClick(GameObject go)
		{
			if (this.StateManager.TutorialDirector.IsEnabled)
			{
				this.StateManager.TutorialDirector.SkipCondition(this.BuildingTemplate.Id + "_placed");
				this.UiBuilderView.Cells[this.CurrentCellId].SetHighlighted(false);
			}
			this.StateManager.Player.BuilderMaps["0"].Buy(this.BuildingTemplate, this.CurrentCellId);
			this._uiBuyPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Cancels a purchase: cell backgrounds return to white, the other HUDs reappear and this
		/// view is destroyed. During a tutorial a cancel is ignored.
		/// </summary>
		public void CancelBuyButtonClick(GameObject go)
		{
			if (this.StateManager.TutorialDirector.IsEnabled)
			{
				return;
			}
			foreach (UiBuilderCellView current in this.Cells)
			{
				current.Background.color = Color.white;
			}
			foreach (UiBuildingView current2 in this.Buildings.Values)
			{
				current2.HideHud(false);
			}
			this.DoDestroy();
		}

		public void AcceptButtonClick(GameObject go)
		{
			this.AcceptBuilding(false);
		}

		/// <summary>
		/// Drops the building in place. With isBuy, QuickDrag is turned off and the map is not
		/// asked to place anything; otherwise ObjectView, with CellId set to CurrentCellId, goes to
		/// BuilderMap.Place. Either way the panel hides, the collider returns to its captured size,
		/// the drop sound and animation play, and dragging stops.
		/// </summary>
		public void AcceptBuilding(bool isBuy)
		{
			if (isBuy)
			{
				this.QuickDrag = false;
			}
			this._uiDraggableToolPanelView.gameObject.SetActive(false);
			if (this._colliderUpscaled)
			{
				this._collider.size = this._collSize;
				this._colliderUpscaled = false;
			}
			this.StateManager.SoundManager.PlayFxSound("building_place_accepted", ChannelType.Center, LoopType.None, -1f, 1f);
			base.GetComponent<Animator>().Play("Building_Drop");
			this._isAnimationPlaying = true;
			this.DragObject.enabled = false;
			this.ObjectView.CellId = this.CurrentCellId;
			GameLogger.Log("UiBuildingView -> " + this.BuildingTemplate.Id + " - " + this.Building.Id);
			if (!isBuy)
			{
				BuilderMap builderMap = this.StateManager.Player.BuilderMaps["0"];
				List<BuildingObjectView> objectViews = new List<BuildingObjectView>();
				objectViews.Add(this.ObjectView);
				builderMap.Place(objectViews, true);
			}
		}

		/// <summary>
		/// Quick-drag counterpart of AcceptBuilding: ValidCellId becomes NewCellId and
		/// UiBuilderView is flagged and asked to apply every changed building place, instead of
		/// placing this one through the map directly.
		/// </summary>
		public void AcceptBuildingOnQuickDrag()
		{
			this._uiDraggableToolPanelView.gameObject.SetActive(false);
			if (this._colliderUpscaled)
			{
				this._collider.size = this._collSize;
				this._colliderUpscaled = false;
			}
			this.StateManager.SoundManager.PlayFxSound("building_place_accepted", ChannelType.Center, LoopType.None, -1f, 1f);
			base.GetComponent<Animator>().Play("Building_Drop");
			this._isAnimationPlaying = true;
			this.DragObject.enabled = false;
			this.NewCellId = this.ValidCellId;
			this.UiBuilderView.BuildingsPositionChanged = true;
			this.UiBuilderView.ApplyNewBuildingsPlaces();
		}

		/// <summary>
		/// Sends a moved building back to the first cell it occupies in the model. A building with
		/// no cells is ignored.
		/// </summary>
		private void CancelButtonClick(GameObject go)
		{
			if (this.Building.Cells.Count == 0)
			{
				return;
			}
			this._uiDraggableToolPanelView.gameObject.SetActive(false);
			this.DragObjectPlace.GetComponent<SpringPositionTotemRush>().enabled = false;
			this.DragObject.enabled = false;
			this.CurrentCellId = this.Building.Cells[0];
		    // Cell-to-position math shared with OnCreateDraggableObject and SpringTo*Position. Row
		    // and column come from dividing by SizeMap[0], matching the cell index. Keep
		    // all copies of this math the same.
		    var xVector = _sizeCell * (SizeMap[0] - 1) / 2f - (SizeMap[0] - 1 - CurrentCellId % SizeMap[0]) * _sizeCell;
		    // With SizeMap [10, 8], _sizeCell 100 and cell 23, x is 450 - (9 - 3) * 100 = -150 and
		    // y is 350 - 2 * 100 = 150: the grid is centred on the origin and y falls as the row
		    // grows.
		    var yVector = _sizeCell * (SizeMap[1] - 1) / 2f - CurrentCellId / SizeMap[0] * _sizeCell;
		    var vector3 = new Vector3(xVector, yVector, 0f);

		    if (this._colliderUpscaled)
		    {
		      this._collider.size = _collSize;
		      this._colliderUpscaled = false;
		    }
		    // Already at the target, so landing finishes at once without a spring.
		    if (this.DragObjectPlace.transform.localPosition == vector3)
		    {
			  OnSpringLandingFinished();
			    return;
		    }
			// A difference of squared distances from the origin within 0.1 counts as arrival: the
			// position snaps to the target and lands immediately.
			var single = this.DragObjectPlace.transform.localPosition.sqrMagnitude - vector3.sqrMagnitude;
			if (single < 0.1f && single > -0.1f)
			{
				this.DragObjectPlace.transform.localPosition = vector3;
			    OnSpringLandingFinished();
			}
			else
			{
				// Otherwise the spring carries the building back and OnSpringLandingFinished,
				// which unsubscribes itself, runs when it arrives.
				var component = this.DragObjectPlace.GetComponent<SpringPositionTotemRush>();
				component.target = vector3;
				component.onFinished += this.OnSpringLandingFinished;
				component.enabled = true;
				this._isAnimationPlaying = true;
			}
		}

		/// <summary>
		/// Handles both upgrade start and purchase. Multiply-type buildings whose next level builds
		/// in 2 or less get neither the construction view nor a scaffold; others get the view, and
		/// also a scaffold when the next level id is above zero. The upgrade sound plays in every
		/// case.
		/// </summary>
		private void OnUpgradeStarted(CoreParams cp, IModelParams param)
		{
			if (this.BuildingView.BuildType != "multiply" || this.BuildingTemplate.Levels[this.Building.NextLevelId()].BuildTime > 2)
			{
				this.CreateConstructionView();
			}
			this.StateManager.SoundManager.PlayFxSound("building_upgrade", ChannelType.Center, LoopType.None, -1f, 1f);
			if (int.Parse(this.Building.NextLevelId()) > 0)
			{
				if (this.BuildingView.BuildType != "multiply" || this.BuildingTemplate.Levels[this.Building.NextLevelId()].BuildTime > 2)
				{
					this.CreateConstructionObject(false);
				}
			}
		}

		/// <summary>
		/// Base sorting offset for subclasses: 200 per row of the top-left cell, of ValidCellId's
		/// row in inventory mode, and a fixed row 10, giving 2000, while on air. Cell 35 on a
		/// 10-wide map gives 600.
		/// </summary>
		protected int GetCurrentSpriteOffset()
		{
			int num = this.CurrentCellId / this.SizeMap[0];
			if (this.InventoryMode)
			{
				num = this.ValidCellId / this.SizeMap[0];
			}
			if (this.OnAir)
			{
				num = 10;
			}
			return num * 200;
		}

		/// <summary>
		/// Applies the same row offset to the scaffold's renderers and puts them on the UI layer on
		/// air or Match3 on the grid. Particle layers get a fixed base of 28 plus the offset and
		/// are reinitialised so the order applies. Nothing happens before CreateConstructionObject
		/// has captured the orders.
		/// </summary>
		private void SortConstructionObjectSprites(bool onAir = false)
		{
			if (this.InitialSortingOrderConstructionObject == null)
			{
				return;
			}
			int num = this.CurrentCellId / this.SizeMap[0];
			if (this.InventoryMode)
			{
				num = this.ValidCellId / this.SizeMap[0];
			}
			if (onAir)
			{
				num = 10;
			}
			int num2 = num * 200;
			int layer = LayerMask.NameToLayer(onAir ? "UI" : "Match3");
			foreach (KeyValuePair<Renderer, int> current in this.InitialSortingOrderConstructionObject)
			{
				current.Key.sortingOrder = current.Value + num2;
				current.Key.gameObject.layer = layer;
			}
			ParticleSystemLayer[] componentsInChildren = this.ConstructionObject.GetComponentsInChildren<ParticleSystemLayer>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				ParticleSystemLayer particleSystemLayer = componentsInChildren[i];
				particleSystemLayer.sortingOrder = 28 + num2;
				particleSystemLayer.Init();
				particleSystemLayer.UpdateSortingOrder();
			}
		}

		/// <summary>
		/// Recreates the scaffold in the state that matches the model without replaying its
		/// build-up: an almost completed building plays out, one still under construction jumps to
		/// the default state.
		/// </summary>
		public void CreateConstructionObjectInstant(bool onAir = false)
		{
			this.CreateConstructionObject(onAir);
			if (this.Building.CheckAlmostCompleted())
			{
				this.ConstructionOut();
			}
			if (this.Building.CheckIsUnderConstruction() && !this.Building.CheckAlmostCompleted())
			{
				this.ConstructionDefaultInstant();
			}
		}

		/// <summary>
		/// Loads the scaffold prefab, the basic one at offset (0, -35) unless the BuildingView
		/// names its own prefab and offsets. It records the scaffold's authored orders, sorts them
		/// for the current row or on air, and plays the construction sound only on the grid.
		/// </summary>
		public void CreateConstructionObject(bool onAir = false)
		{
			BuildingView buildingView = this.StateManager.Views.BuilderMapsView["0"].BuildingsView[this.BuildingTemplate.Id];
			ContentView contentView = this.StateManager.Views.ContentsView["building_construction_prefab_basic"];
			float num = 0f;
			float num2 = -35f;
			if (buildingView.ConstructionPrefab != string.Empty)
			{
				contentView = this.StateManager.Views.ContentsView[buildingView.ConstructionPrefab];
				num = buildingView.ConstructionPrefabOffsetX;
				num2 = buildingView.ConstructionPrefabOffsetY;
			}
			GameObject original = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate(UnityEngine.Object obj)
			{
			}, false) as GameObject;
			// The scaffold shares DragObject's parent, so it moves with the building while
			// dragged.
			GameObject gameObject = NGUITools.AddChild(this.DragObject.transform.parent.gameObject, original);
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = new Vector3(num, num2, 0f);
			this.InitialSortingOrderConstructionObject = new Dictionary<Renderer, int>();
			Renderer[] componentsInChildren = gameObject.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Renderer renderer = componentsInChildren[i];
				this.InitialSortingOrderConstructionObject[renderer] = renderer.sortingOrder;
			}
			this.ConstructionObject = gameObject;
			this.SortConstructionObjectSprites(onAir);
			if (!onAir)
			{
				this.StateManager.SoundManager.PlayFxSound("building_construction", ChannelType.Center, LoopType.None, -1f, 1f);
			}
		}

		private void ConstructionDefaultInstant()
		{
			Animator component = this.ConstructionObject.GetComponent<Animator>();
			component.Play("Construction_Default");
		}

		/// <summary>
		/// Marks construction as confirmed and, when a scaffold exists, plays its out animation and
		/// completion sound; StopParticleGenerators then winds down its particles and destroys it.
		/// </summary>
		public void ConstructionOut()
		{
			// In a tutorial the construction-finished condition for this template is skipped
			// first.
			if (this.StateManager.TutorialDirector.IsEnabled)
			{
				this.StateManager.TutorialDirector.SkipCondition(this.BuildingTemplate.Id + "_construction_finished");
			}
			this._isConstructionConfirmed = true;
			if (this.ConstructionObject != null)
			{
				this.ConstructionObject.GetComponent<Animator>().SetTrigger("Construction_Out");
				this.StateManager.SoundManager.PlayFxSound("building_completed", ChannelType.Center, LoopType.None, -1f, 1f);
				ParticleSystem[] componentsInChildren = this.ConstructionObject.GetComponentsInChildren<ParticleSystem>();
				base.StartCoroutine(this.StopParticleGenerators(componentsInChildren));
			}
		}

		/// <summary>
		/// Plays or stops every particle system in the scaffold; without a scaffold nothing
		/// happens.
		/// </summary>
		public void StartParticleGenerators(bool start)
		{
			if (!this.ConstructionObject)
			{
				return;
			}
			ParticleSystem[] componentsInChildren = this.ConstructionObject.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particleSystem in componentsInChildren)
			{
				if (particleSystem != null)
				{
					if (start)
					{
						particleSystem.Play();
					}
					else
					{
						particleSystem.Stop();
					}
				}
			}
		}

		public void DestroyConstructionObject()
		{
			if (this.ConstructionObject != null)
			{
				UnityEngine.Object.Destroy(this.ConstructionObject);
			}
		}

		/// <summary>
		/// Creates the construction progress view under TopPanelPlace, but only while the building
		/// is under construction; its last flag is true when no placement animation is playing.
		/// </summary>
		private void CreateConstructionView()
		{
			ContentView contentView = this.StateManager.Views.ContentsView["construction_view"];
			if (this.TopPanelPlace != null)
			{
				GameObject original = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate(UnityEngine.Object prefab)
				{
				}, false) as GameObject;
				if (this.Building.CheckIsUnderConstruction())
				{
					this._uiConstructionView = UnityEngine.Object.Instantiate<GameObject>(original).GetComponent<UiConstructionView>();
					this._uiConstructionView.transform.parent = this.TopPanelPlace.transform;
					this._uiConstructionView.transform.localPosition = Vector3.zero;
					this._uiConstructionView.transform.localScale = Vector3.one;
					this._uiConstructionView.Init(this.StateManager, this.Building, this, !this._isAnimationPlaying);
				}
			}
		}

		/// <summary>
		/// Swaps this view for the prefab of the level carried by the event. The new view is added
		/// beside this one, takes this view's entry in Buildings, inherits the scaffold, is
		/// initialised with the same shared objects and OnAirStarted, plays the finish effects, and
		/// this view then destroys itself.
		/// </summary>
		private void OnUpgradeCompleted(CoreParams cp, IModelParams param)
		{
			BuildingParams buildingParams = (BuildingParams)param;
			LevelView levelView = this.BuildingView.LevelsView[buildingParams.Level.Id];
			ContentView contentView = this.StateManager.Views.ContentsView[levelView.Content];
			GameObject original = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate(UnityEngine.Object obj)
			{
			}, false) as GameObject;
			GameObject gameObject = NGUITools.AddChild(base.gameObject.transform.parent.gameObject, original);
			UiBuildingView component = gameObject.GetComponent<UiBuildingView>();
			this.Buildings[this.Building] = component;
			// The scaffold is handed over before Init so the new view sees it and plays it out
			// once construction has ended.
			if (this.ConstructionObject != null)
			{
				this.ConstructionObject.transform.parent = component.SpriteBuilding.transform.parent;
				component.ConstructionObject = this.ConstructionObject;
			}
			// No lockToMouse key is passed, so the new view does not follow the pointer.
			component.Init(this.StateManager, new Dictionary<string, object>
			{
				{
					"buildingTemplate",
					this.BuildingTemplate
				},
				{
					"building",
					this.Building
				},
				{
					"buildingView",
					this.BuildingView
				},
				{
					"dragObjectPlace",
					this.DragObjectPlace
				},
				{
					"cells",
					this.Cells
				},
				{
					"resourceViews",
					this.ResourceViews
				},
				{
					"buildings",
					this.Buildings
				},
				{
					"uiBuilderView",
					this.UiBuilderView
				}
			});
			component.OnAirStarted = this.OnAirStarted;
			component.InstantiateFinishConstructionFx();
			if (this.StateManager.TutorialDirector.IsEnabled)
			{
				this.StateManager.TutorialDirector.SkipCondition("construction_speed_up");
			}
			// DoDestroy detaches this view's model events, so only the new view reacts from now
			// on.
			this.DoDestroy();
		}

		/// <summary>
		/// Spawns confetti, and fireworks for the townhall, shifted right to the footprint's
		/// centre: a footprint 3 cells wide moves them (3 - 1) * 140 / 2 = 140 units.
		/// </summary>
		public void InstantiateFinishConstructionFx()
		{
			float num = (float)(this.BuildingTemplate.Size[0] - 1) * 140f / 2f;
			GameObject content = this.StateManager.Display.LoadPrefab("fx_finish_update_confetti", false, null);
			this._fxFinishUpgradeConfetti = NGUITools.AddChild(base.gameObject, content);
			Vector3 localPosition = this._fxFinishUpgradeConfetti.transform.localPosition;
			localPosition.x += num;
			this._fxFinishUpgradeConfetti.transform.localPosition = localPosition;
			this._fxFinishUpgradeFirework = null;
			if (this.BuildingTemplate.Id == "townhall")
			{
				content = this.StateManager.Display.LoadPrefab("fx_finish_update", false, null);
				this._fxFinishUpgradeFirework = NGUITools.AddChild(base.gameObject, content);
				localPosition = this._fxFinishUpgradeFirework.transform.localPosition;
				localPosition.x += num;
				this._fxFinishUpgradeFirework.transform.localPosition = localPosition;
			}
		}

		/// <summary>
		/// Winds down the scaffold: after 0.5 s emission drops to zero, after another 1.5 s the
		/// systems stop, 0.2 s later the scaffold is destroyed, and 1.5 s after that the finish
		/// effects are removed, 3.7 s in all.
		/// </summary>
		public IEnumerator StopParticleGenerators(ParticleSystem[] particleGenerators)
		{
			yield return new WaitForSeconds(0.5f);
			ParticleSystem[] array = particleGenerators;
			for (int i = 0; i < array.Length; i++)
			{
				ParticleSystem particleSystem = array[i];
				if (particleSystem != null)
				{
					particleSystem.emissionRate = 0f;
				}
			}
			yield return new WaitForSeconds(1.5f);
			array = particleGenerators;
			for (int i = 0; i < array.Length; i++)
			{
				ParticleSystem particleSystem2 = array[i];
				if (particleSystem2 != null)
				{
					particleSystem2.Stop();
				}
			}
			yield return new WaitForSeconds(0.2f);
			UnityEngine.Object.Destroy(this.ConstructionObject);
			yield return new WaitForSeconds(1.5f);
			if (this._fxFinishUpgradeConfetti != null)
			{
				UnityEngine.Object.Destroy(this._fxFinishUpgradeConfetti);
			}
			if (this._fxFinishUpgradeFirework != null)
			{
				UnityEngine.Object.Destroy(this._fxFinishUpgradeFirework);
			}
            yield break;
		}

		private void OnBuildingRemoved(CoreParams cp, IModelParams param)
		{
			this.DoDestroy();
		}

		/// <summary>
		/// Undoes Init's event subscriptions and the inventory drop hook, and hides the shared
		/// highlighter over 0.5 s while dropping this view's reference to it. DoDestroy runs it
		/// before destroying the GameObject.
		/// </summary>
		protected virtual void OnDestroyed()
		{
			if (this.InventoryView != null)
			{
				UIEventListener.Get(this.InventoryView.DropObject).onDrop -= new UIEventListener.ObjectDelegate(this.OnDropItem);
			}
			if (this.Building != null)
			{
				this.Building.Event.Detach(Building.BuildingEvent.upgrade_instant, new Action<CoreParams, IModelParams>(this.OnUpgradeCompleted));
				this.Building.Event.Detach(Building.BuildingEvent.upgrade_started, new Action<CoreParams, IModelParams>(this.OnUpgradeStarted));
				this.Building.Event.Detach(Building.BuildingEvent.buy, new Action<CoreParams, IModelParams>(this.OnUpgradeStarted));
				this.Building.Event.Detach(Building.BuildingEvent.upgrade_completed, new Action<CoreParams, IModelParams>(this.OnUpgradeCompleted));
				this.Building.Event.Detach(Building.BuildingEvent.removed, new Action<CoreParams, IModelParams>(this.OnBuildingRemoved));
			}
			if (this._cellHighlighter != null)
			{
				this._cellHighlighter.Hide(0.5f);
				this._cellHighlighter = null;
			}
		}

		/// <summary>
		/// Lifts (onAir true) or lands the visuals. On air every authored order gains 2000; on the
		/// grid the offset is 200 per row of the footprint's bottom edge, so top-left cell 47 on a
		/// 10-wide map with height 2 gives row 5 and 1000. Damage overlay and scaffold follow, and
		/// the collider centre moves to z -1 on air and back to 0.
		/// </summary>
		private void SetSpritesOrder(bool onAir)
		{
			this.OnAir = onAir;
			if (this.OnAir)
			{
				// Lifting refreshes the highlight without a colour change and then notifies
				// OnAirStarted listeners.
				this.FillBuildingBorders(false);
			}
			if (this.OnAir && this.OnAirStarted != null)
			{
				this.OnAirStarted(this);
			}
			int num;
			int num2 = LayerMask.NameToLayer(onAir ? "UI" : "Match3");
			// Layers change only in inventory mode, where the tilted renderers move to UI on air
			// and Match3 on landing.
			if (!this.InventoryMode)
			{
				num = this.CurrentCellId / this.SizeMap[0];
			}
			else
			{
				num = this.ValidCellId / this.SizeMap[0];
				Renderer[] componentsInChildren = this.tiltObject.gameObject.GetComponentsInChildren<Renderer>(true);
				for (int j = 0; j < componentsInChildren.Length; j++)
				{
					Renderer renderer = componentsInChildren[j];
					renderer.gameObject.layer = num2;
				}
			}
			int num3 = this.BuildingTemplate.Size[1] - 1;
			num += num3;
			int num4 = onAir ? 2000 : (num * 200);
			foreach (KeyValuePair<Renderer, int> current in this.InitialSortingOrder)
			{
				if (current.Key != null)
				{
					current.Key.sortingOrder = num4 + current.Value;
				}
			}
			if (this._damageObjController != null)
			{
				this._damageObjController.Sort(onAir ? 10 : num, true, this.InventoryMode ? num2 : -1);
			}
			if (this.ConstructionObject != null)
			{
				this.SortConstructionObjectSprites(onAir);
			}
			BoxCollider collider = this._collider;
			Vector3 center = collider.center;
			center.z = (float)(onAir ? -1 : 0);
			collider.center = center;
		}

		/// <summary>
		/// Sprite ordering runs before the subclass hook, so overrides of OnSetObject see the
		/// updated OnAir state.
		/// </summary>
		private void SetObjects(bool enable)
		{
			this.SetSpritesOrder(enable);
			this.OnSetObject(enable);
		}

		protected virtual void OnSetObject(bool enable)
		{
		}

		/// <summary>
		/// Finishes a landing: ends the drag, hides the inventory drop target, parents the building
		/// under the BuildingPlace of CurrentCellId, restores the tooltip and grid sorting, then
		/// resets CurrentCellId to the model's first cell, or 0 for an unplaced building.
		/// </summary>
		public void OnSetCell()
		{
			this.SetDrag(false);
			if (this.InventoryMode)
			{
				this.InventoryView.DropObject.SetActive(false);
			}
			this._isAnimationPlaying = false;
			base.gameObject.transform.parent = this.Cells[this.CurrentCellId].BuildingPlace.transform;
			if (this.UiBuildingResourceTooltipView != null)
			{
				this.UiBuildingResourceTooltipView.gameObject.SetActive(true);
			}
			this.SetObjects(false);
			this.tiltObject.enabled = false;
			this.CurrentCellId = ((this.Building.Cells.Count > 0) ? this.Building.Cells[0] : 0);
			if (this._uiConstructionView != null)
			{
				this._uiConstructionView.SetActive(true);
			}
			// A level-0 building still under construction gets its scaffold here once it lands,
			// subject to the same multiply and build-time rule as OnUpgradeStarted.
			if (this.Building.Level.Id == "0" && this.Building.CheckIsUnderConstruction() && this.ConstructionObject == null && (this.BuildingView.BuildType != "multiply" || this.BuildingTemplate.Levels[this.Building.NextLevelId()].BuildTime > 2))
			{
				this.CreateConstructionObject(false);
			}
		}

		/// <summary>
		/// Enables or greys out the accept button of the active panel, the buy panel for a
		/// template, the move panel for a building. The place is valid when the map returns one and
		/// all its cells lie in UiBuilderView.HighlightedCells when such a set exists. The button
		/// only changes on a state change, so its animation does not restart every call.
		/// </summary>
		public void OnSpringPositionFinished()
		{
			UiDraggableToolPanelView uiDraggableToolPanelView = (this.Building == null) ? this._uiBuyPanel : this._uiDraggableToolPanelView;
			IList<int> buildingPlace;
			if (this.Building != null)
			{
				buildingPlace = this.StateManager.Player.BuilderMaps["0"].GetBuildingPlace(this.Building, this.CurrentCellId);
			}
			else
			{
				buildingPlace = this.StateManager.Player.BuilderMaps["0"].GetBuildingPlace(this.BuildingTemplate, this.CurrentCellId);
			}
			bool flag = false;
			if (buildingPlace != null && this.UiBuilderView.HighlightedCells != null)
			{
				foreach (int current in buildingPlace)
				{
					if (!this.UiBuilderView.HighlightedCells.Contains(current))
					{
						flag = true;
					}
				}
			}
			if (buildingPlace != null && !flag)
			{
				if (uiDraggableToolPanelView.AcceptButton.color != Color.white)
				{
					uiDraggableToolPanelView.AcceptButton.color = Color.white;
					uiDraggableToolPanelView.AcceptButton.GetComponent<Collider>().enabled = true;
					uiDraggableToolPanelView.AcceptButtonAnimation.Play("AcceptButtonAnimation");
				}
			}
			else if (uiDraggableToolPanelView.AcceptButton.color != Color.grey)
			{
				uiDraggableToolPanelView.AcceptButtonAnimation.Play("AcceptButtonAnimationStop");
				uiDraggableToolPanelView.AcceptButton.color = Color.grey;
				uiDraggableToolPanelView.AcceptButton.GetComponent<Collider>().enabled = false;
			}
			this.FillBuildingBorders(true);
		}

		/// <summary>
		/// Completes a cancel: hides the panel, reports the building's cells to CityManager as a
		/// new list copied from Building.Cells, resets the collider, plays the drop animation,
		/// removes this handler from the spring and shows the other HUDs again.
		/// </summary>
		private void OnSpringLandingFinished()
		{
			this._isAnimationPlaying = true;
			this._uiDraggableToolPanelView.gameObject.SetActive(false);
			this.UiBuilderView.CityManager.BuildingPlaced(this.Building, new List<int>(this.Building.Cells));
			if (this._colliderUpscaled)
			{
				this._collider.size = this._collSize;
				this._colliderUpscaled = false;
			}
			base.GetComponent<Animator>().Play("Building_Drop");
			this.DragObject.enabled = false;
			this._collider.size = this._collSize;

			DragObjectPlace.GetComponent<SpringPositionTotemRush>().onFinished -= OnSpringLandingFinished;
			
			foreach (UiBuildingView current in this.Buildings.Values)
			{
				current.HideHud(false);
			}
		}

		/// <summary>
		/// Turns the building into a draggable object. DragObjectPlace is moved to the building's
		/// world position before the building is parented to it, so nothing jumps on screen. The
		/// move panel shows only for a building outside inventory and quick-drag modes; a template
		/// shows the buy panel.
		/// </summary>
		public void OnCreateDraggableObject()
		{
			this.DragObjectPlace.transform.position = base.gameObject.transform.position;
			base.gameObject.transform.parent = this.DragObjectPlace.transform;
			this.DragObject.target = this.DragObjectPlace.transform;
			this.DragObject.enabled = true;
			if (this.Building != null)
			{
				if (!this.InventoryMode && !this.QuickDrag)
				{
					this._uiDraggableToolPanelView.gameObject.SetActive(true);
				}
				if (this.UiBuildingResourceTooltipView != null)
				{
					this.UiBuildingResourceTooltipView.gameObject.SetActive(false);
				}
			}
			else
			{
				this._uiBuyPanel.gameObject.SetActive(true);
			}
			this._isAnimationPlaying = false;
			this.SetDrag(true);
			if (!this.InventoryMode)
			{
				if (!this.QuickDrag || this.Building == null)
				{
					this.tiltObject.enabled = true;
				}

				var a = this._sizeCell * (this.SizeMap[0] - 1) / 2f -
				        (this.SizeMap[0] - 1 - this.CurrentCellId % this.SizeMap[0]) * this._sizeCell;
				var y = this._sizeCell * (this.SizeMap[1] - 1) / 2f -
				        this.CurrentCellId / this.SizeMap[0] * this._sizeCell;
				var vector3 = new Vector3(a, y, 0f);
			  // When the button is held on the building, or in quick drag, the pointer is
			  // converted to UI space as in LockToMouseOnUpdate and the grab offset stored, and
			  // pointer locking starts.
			  if (UICamera.hoveredObject == this.DragObject.gameObject || this.QuickDrag)
			  {
				if (Input.GetMouseButton(0))
				{
					if (this._uiRoot == null)
					{
						this._uiRoot = NGUITools.FindInParents<UIRoot>(base.transform.parent);
					}

					var vector32 = Input.mousePosition * this._uiRoot.pixelSizeAdjustment;
					var single = this._uiRoot.manualHeight * 0.5f;
					vector32.x = vector32.x - single * UICamera.mainCamera.aspect;
					vector32.y = vector32.y - single;
					vector32.x = vector32.x - this._dragContentOffset.x;
					this._dragContentInitDiff = this.DragObjectPlace.transform.localPosition - vector32;
					this.LockToMouse = true;
				}
				}

				// Without pointer locking the spring carries the building to its current cell.
				if (!this.LockToMouse)
				{
					this.DragObjectPlace.GetComponent<SpringPositionTotemRush>().target = vector3;
					this.DragObjectPlace.GetComponent<SpringPositionTotemRush>().enabled = true;
				}
			}
			// Busy cells are fetched once per drag, then the accept button state is refreshed for
			// the starting cell.
			this._busyCells = this.StateManager.Player.BuilderMaps["0"].GetBusyCells(this.Building);
			this.OnSpringPositionFinished();
		}

		public void OnTurnOffStart()
		{
			this._fxDirt.Play();
		}

		private void SetDragCamera(bool isEnable, bool isDisableAllways = true)
		{
			if (isDisableAllways)
			{
				return;
			}
			UIDragCamera component = this.DragObject.GetComponent<UIDragCamera>();
			if (component != null)
			{
				component.enabled = isEnable;
			}
		}

		/// <summary>
		/// Picks one sound name at random; an empty list gives an empty string, which every caller
		/// skips.
		/// </summary>
		private string GetRandomSound(List<string> sounds)
		{
			if (sounds.Count == 0)
			{
				return string.Empty;
			}
			int index = UnityEngine.Random.Range(0, sounds.Count);
			return sounds[index];
		}

		/// <summary>
		/// Landing effects: smoke, cell backgrounds back to white, a random drop sound plus the
		/// building's unique sound, and the other HUDs shown again.
		/// </summary>
		public void OnLandingEnd()
		{
			this._fxSmoke.Play();
			foreach (UiBuilderCellView current in this.Cells)
			{
				current.Background.color = Color.white;
			}
			string randomSound = this.GetRandomSound(this.BuildingView.DropSoundFX);
			if (!string.IsNullOrEmpty(randomSound))
			{
				this.StateManager.SoundManager.PlayFxSound(randomSound, ChannelType.Center, LoopType.None, -1f, 1f);
			}
			if (!string.IsNullOrEmpty(this.BuildingView.UniqueSoundFX))
			{
				this.StateManager.SoundManager.PlayFxSound(this.BuildingView.UniqueSoundFX, ChannelType.Center, LoopType.None, -1f, 1f);
			}
			foreach (UiBuildingView current2 in this.Buildings.Values)
			{
				current2.HideHud(false);
			}
		}

		/// <summary>
		/// Strips the behaviour but keeps the GameObject: when Cells is set the other HUDs
		/// reappear, tilt colliders are disabled, and the UIDragObject and this component are
		/// destroyed.
		/// </summary>
		public void SpecialDestroy()
		{
			if (this.Cells != null)
			{
				foreach (UiBuildingView current in this.Buildings.Values)
				{
					current.HideHud(false);
				}
			}
			if (this.tiltObject != null)
			{
				Collider[] componentsInChildren = this.tiltObject.GetComponentsInChildren<Collider>(true);
				Collider[] array = componentsInChildren;
				for (int i = 0; i < array.Length; i++)
				{
					Collider collider = array[i];
					collider.enabled = false;
				}
			}
			if (this.DragObject != null)
			{
				UnityEngine.Object.Destroy(this.DragObject);
			}
			UnityEngine.Object.Destroy(this);
		}

		/// <summary>
		/// Turns the building into a static shop icon: tints the Color sprite, disables tilt
		/// colliders and the animator, removes ElementView, offsets the object by the negated panel
		/// positions, scales it by additionalScale on mobile, and destroys this component.
		/// </summary>
		public virtual void ShopItemPrepare(float additionalScale = 1f)
		{
			Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Renderer renderer = componentsInChildren[i];
				if (renderer.gameObject.name == "Color")
				{
					SpriteRenderer spriteRenderer = renderer as SpriteRenderer;
					if (spriteRenderer != null)
					{
						spriteRenderer.color = new Color(0.29411766f, 0.7921569f, 1f);
					}
				}
			}
			if (this.tiltObject != null)
			{
				Collider[] componentsInChildren2 = this.tiltObject.GetComponentsInChildren<Collider>(true);
				Collider[] array = componentsInChildren2;
				for (int i = 0; i < array.Length; i++)
				{
					Collider collider = array[i];
					collider.enabled = false;
				}
			}
			base.GetComponent<Animator>().enabled = false;
			ElementView component = base.GetComponent<ElementView>();
			if (component != null)
			{
				UnityEngine.Object.Destroy(component);
			}
			base.transform.localPosition = -this.BottomPanelPlace.transform.localPosition - this.TopPanelPlace.transform.parent.localPosition;
			if (ScreenInfo.IsMobile)
			{
				base.transform.localScale *= additionalScale;
			}
			UnityEngine.Object.Destroy(this);
		}

		/// <summary>
		/// Prepares the building for the illusion menu: colliders off, ElementView removed, and
		/// every renderer on the Default sorting layer and UIDialog layer with its order raised by
		/// 8. This component stays attached.
		/// </summary>
		public virtual void IllusionMenuPrepare()
		{
			if (this.tiltObject != null)
			{
				Collider[] componentsInChildren = this.tiltObject.GetComponentsInChildren<Collider>(true);
				Collider[] array = componentsInChildren;
				for (int i = 0; i < array.Length; i++)
				{
					Collider collider = array[i];
					collider.enabled = false;
				}
			}
			ElementView component = base.GetComponent<ElementView>();
			if (component != null)
			{
				UnityEngine.Object.Destroy(component);
			}
			Renderer[] componentsInChildren2 = base.GetComponentsInChildren<Renderer>(true);
			int num = LayerMask.NameToLayer("UIDialog");
			Renderer[] array2 = componentsInChildren2;
			for (int j = 0; j < array2.Length; j++)
			{
				Renderer renderer = array2[j];
				renderer.sortingLayerName = "Default";
				renderer.sortingOrder += 8;
				renderer.gameObject.layer = num;
			}
		}

		/// <summary>
		/// Prepares a static preview for an unlock panel drawn from panelOffset upward: renderers
		/// and particle layers move to the Default sorting layer and UIDialog layer with
		/// panelOffset added, Particles objects are deactivated and particle systems removed, then
		/// the sprites are tinted and this component destroyed.
		/// </summary>
		public virtual void UnlockedViewItemPrepare(int panelOffset)
		{
			if (this.tiltObject != null)
			{
				Collider[] componentsInChildren = this.tiltObject.GetComponentsInChildren<Collider>(true);
				Collider[] array = componentsInChildren;
				for (int i = 0; i < array.Length; i++)
				{
					Collider collider = array[i];
					collider.enabled = false;
				}
			}
			ElementView component = base.GetComponent<ElementView>();
			if (component != null)
			{
				UnityEngine.Object.Destroy(component);
			}
			Transform parent = this.TopPanelPlace.transform.parent;
			parent.localPosition = new Vector3(0f, 35f, 0f);
			Renderer[] componentsInChildren2 = base.GetComponentsInChildren<Renderer>();
			int num = LayerMask.NameToLayer("UIDialog");
			Renderer[] array2 = componentsInChildren2;
			for (int j = 0; j < array2.Length; j++)
			{
				Renderer renderer = array2[j];
				renderer.sortingLayerName = "Default";
				renderer.sortingOrder += panelOffset;
				// The Shadow renderer is set to panelOffset itself rather than offset from its
				// authored order.
				if (renderer.name == "Shadow")
				{
					renderer.sortingOrder = panelOffset;
				}
				renderer.gameObject.layer = num;
			}
			Transform[] componentsInChildren3 = base.gameObject.GetComponentsInChildren<Transform>();
			for (int k = 0; k < componentsInChildren3.Length; k++)
			{
				Transform transform = componentsInChildren3[k];
				if (transform.name == "Particles")
				{
					transform.gameObject.SetActive(false);
				}
			}
			ParticleSystemLayer[] componentsInChildren4 = base.GetComponentsInChildren<ParticleSystemLayer>();
			for (int l = 0; l < componentsInChildren4.Length; l++)
			{
				ParticleSystemLayer particleSystemLayer = componentsInChildren4[l];
				particleSystemLayer.sortingLayerName = "Default";
				particleSystemLayer.sortingOrder += panelOffset;
				particleSystemLayer.gameObject.layer = num;
				particleSystemLayer.UpdateSortingOrder();
			}
			ParticleSystem[] componentsInChildren5 = base.GetComponentsInChildren<ParticleSystem>();
			for (int m = 0; m < componentsInChildren5.Length; m++)
			{
				ParticleSystem particleSystem = componentsInChildren5[m];
				UnityEngine.Object.Destroy(particleSystem);
			}
			Renderer[] componentsInChildren6 = base.GetComponentsInChildren<Renderer>(true);
			for (int n = 0; n < componentsInChildren6.Length; n++)
			{
				Renderer renderer2 = componentsInChildren6[n];
				if (renderer2.gameObject.name == "Color")
				{
					this.SpriteColor = (renderer2 as SpriteRenderer);
				}
				if (renderer2.gameObject.name == "Flag")
				{
					renderer2.material = new Material(renderer2.material);
					this.FlagColor = (renderer2 as SpriteRenderer);
				}
			}
			if (this.SpriteColor != null)
			{
				this.SpriteColor.color = new Color(0.29411766f, 0.7921569f, 1f);
			}
			if (this.FlagColor != null)
			{
				this.FlagColor.color = new Color(0.29411766f, 0.7921569f, 1f);
			}
			UnityEngine.Object.Destroy(this);
		}

		public void MoveToInventory()
		{
			this.InventoryView.Add(this);
		}

		public void UpdateInventoryBlankItemsState()
		{
			this.InventoryView.UpdateBlankItemsState();
		}

		public void LockClick(bool enableLock)
		{
			this.IsClickLocked = enableLock;
		}

		public UiBuildingResourceTooltipView GetResourceTooltip()
		{
			return this.UiBuildingResourceTooltipView;
		}

		/// <summary>
		/// Returns the top-left cell that keeps the whole footprint on the map when the pointer is
		/// over grid cell index, or -1 off the grid. With SizeMap [10, 8], size [3, 2] and index 58
		/// (row 5, column 8): row becomes 4, column 8 + 3 &gt; 10 clamps to 7, giving 47.
		/// </summary>
		private int GetCellId()
		{
			Vector3 vector = Input.mousePosition;
			// An active touch that began or moved this frame overrides the mouse position.
			if (Input.touchCount > 0 && (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(0).phase == TouchPhase.Moved))
			{
				vector = Input.GetTouch(0).position;
			}
			Camera gameCamera = this.StateManager.Display.GameCamera;
			Vector3 position = gameCamera.ScreenToWorldPoint(vector);
			position = this.UiBuilderView.Grid.transform.InverseTransformPoint(position);
			int num = ElementView.TransformPositionToIndex(position);
			if (num != -1)
			{
				int num2 = num / this.SizeMap[0];
				if (this.BuildingTemplate.Size[1] > 1)
				{
					num2 = Mathf.Max(0, num2 - (this.BuildingTemplate.Size[1] - 1));
				}
				int num3 = num % this.SizeMap[0];
				if (num3 + this.BuildingTemplate.Size[0] > this.SizeMap[0])
				{
					num3 = this.SizeMap[0] - this.BuildingTemplate.Size[0];
				}
				if (num2 + this.BuildingTemplate.Size[1] > this.SizeMap[1])
				{
					num2 = this.SizeMap[1] - this.BuildingTemplate.Size[1];
				}
				num = num2 * this.SizeMap[0] + num3;
			}
			return num;
		}

		public void PlayAnimationSelected()
		{
			if (this._animator != null)
			{
				this._animator.SetTrigger("Selected");
			}
			string randomSound = this.GetRandomSound(this.BuildingView.SelectedSoundFX);
			if (!string.IsNullOrEmpty(randomSound))
			{
				this.StateManager.SoundManager.PlayFxSound(randomSound, ChannelType.Center, LoopType.None, -1f, 1f);
			}
			if (!string.IsNullOrEmpty(this.BuildingView.UniqueSoundFX))
			{
				this.StateManager.SoundManager.PlayFxSound(this.BuildingView.UniqueSoundFX, ChannelType.Center, LoopType.None, -1f, 1f);
			}
		}

		/// <summary>
		/// In inventory mode a completed building either returns to the inventory in erase mode or
		/// shows its HUD. On the grid a click during a drag snaps to the cell under the pointer;
		/// otherwise it confirms finished construction, or selects the building, or shows the
		/// speed-up for one under construction.
		/// </summary>
		private void OnClickBuilding(GameObject go)
		{
			if (this.InventoryMode)
			{
				if (!this.Building.CheckCompleted())
				{
					return;
				}
				UiMainScreenView uiMainScreenView = this.StateManager.Display.CurrentScreen as UiMainScreenView;
				if (uiMainScreenView != null)
				{
					if (uiMainScreenView.InventoryEraseMode)
					{
						this.InventoryView.Add(this);
					}
					else if (!this.IsDrag && !this._isAnimationPlaying)
					{
						this.PlayAnimationSelected();
						if (this.UiBuildingResourceTooltipView != null)
						{
							this.UiBuildingResourceTooltipView.EnableTooltip(false);
						}
						this.UiBuildingButtonsHudView.Show(this.CurrentCellId);
					}
				}
			}
			else
			{
				if (this.IsDrag && !this._isAnimationPlaying)
				{
					// A cell of -1 keeps the current cell, so a click off the grid springs back to
					// where the building was.
					int cellId = this.GetCellId();
					if (cellId != -1)
					{
						this.CurrentCellId = cellId;
					}
					this.SpringToCurrentPosition();
					return;
				}
				if (this.StateManager.TutorialDirector.IsEnabled)
				{
					this.StateManager.TutorialDirector.SkipCondition(this.BuildingTemplate.Id + "_selected");
				}
				if (this.Building == null || this.IsClickLocked)
				{
					return;
				}
				// An almost completed building with a scaffold is confirmed by the first click;
				// later clicks do nothing until it finishes.
				if (this.Building.CheckAlmostCompleted() && this.ConstructionObject != null)
				{
					if (!this._isConstructionConfirmed)
					{
						this._isConstructionConfirmed = true;
						this.ConfirmConstruction();
					}
					return;
				}
				if (!this.IsDrag && !this._isAnimationPlaying && !this.Building.CheckIsUnderConstruction())
				{
					// Another object on DragObjectPlace blocks selection.
					if (this.UiBuilderView.DragObjectPlace.transform.childCount != 0)
					{
						return;
					}
					string randomSound = this.GetRandomSound(this.BuildingView.SelectedSoundFX);
					if (!string.IsNullOrEmpty(randomSound))
					{
						this.StateManager.SoundManager.PlayFxSound(randomSound, ChannelType.Center, LoopType.None, -1f, 1f);
					}
					if (!string.IsNullOrEmpty(this.BuildingView.UniqueSoundFX))
					{
						this.StateManager.SoundManager.PlayFxSound(this.BuildingView.UniqueSoundFX, ChannelType.Center, LoopType.None, -1f, 1f);
					}
					// Collecting resources takes priority: selection and HUD happen only when
					// CollectResources returns false, and the tooltip is hidden either way.
					if (this.UiBuildingResourceTooltipView != null)
					{
						if (!this.UiBuildingResourceTooltipView.CollectResources())
						{
							base.GetComponent<Animator>().SetTrigger("Selected");
							this.UiBuildingButtonsHudView.Show(this.CurrentCellId);
							// Every view is deselected first, so only one building is selected at
							// a time.
							foreach (UiBuildingView current in this.UiBuilderView.Buildings.Values)
							{
								if (current != null)
								{
									current.IsSelected = false;
								}
							}
							this.IsSelected = true;
						}
						this.UiBuildingResourceTooltipView.EnableTooltip(false);
					}
					else
					{
						base.GetComponent<Animator>().SetTrigger("Selected");
						this.UiBuildingButtonsHudView.Show(this.CurrentCellId);
						foreach (UiBuildingView current2 in this.UiBuilderView.Buildings.Values)
						{
							if (current2 != null)
							{
								current2.IsSelected = false;
							}
						}
						this.IsSelected = true;
					}
				}
				if (this.Building.CheckIsUnderConstruction() && this._uiConstructionView != null)
				{
					this._uiConstructionView.ShowSpeedupButton(null);
				}
			}
		}

		/// <summary>
		/// Confirms finished construction: in the tutorial the house condition is skipped, the
		/// scaffold is moved to the building's parent and triggered, and the model is completed.
		/// </summary>
		public void ConfirmConstruction()
		{
			if (this.StateManager.TutorialDirector.IsEnabled && this.BuildingTemplate.Id == "house")
			{
				this.StateManager.TutorialDirector.SkipCondition("house_construction_finished");
			}
			this._isConstructionConfirmed = true;
			if (this.ConstructionObject != null)
			{
				this.ConstructionObject.transform.parent = base.transform.parent;
				Animator component = this.ConstructionObject.GetComponent<Animator>();
				component.ResetTrigger("Construction_Confirmed");
				component.SetTrigger("Construction_Confirmed");
			}
			this.Building.Complete();
		}

		/// <summary>
		/// Lists the footprint cells from startCell row by row, using Match3Map.Width as the row
		/// stride, without bounds or occupancy checks.
		/// </summary>
		private List<int> GetBuildingCellsUnchecked(int startCell)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < this.BuildingTemplate.Size[1]; i++)
			{
				for (int j = 0; j < this.BuildingTemplate.Size[0]; j++)
				{
					list.Add(startCell + j + i * Match3Map.Width);
				}
			}
			return list;
		}

		/// <summary>
		/// In inventory mode a release ends the drag: a negative ValidCellId returns the building
		/// to the inventory, otherwise it is placed at ValidCellId and its cells marked busy. On
		/// the grid a press first confirms a leftover scaffold, then a release of a drag either
		/// accepts the quick-drag spot or springs back, and a new press restarts the hold timer.
		/// </summary>
		public void OnPressItem(GameObject go, bool pressed)
		{
			if (this.InventoryMode)
			{
				if (!this.Building.CheckCompleted())
				{
					return;
				}
				if (!this._pressed && this.IsDrag)
				{
					this.SetDrag(false);
					this._isAnimationPlaying = false;
					if (this.ValidCellId < 0)
					{
						this.InventoryView.DropObject.SetActive(false);
						this.InventoryView.Add(this);
					}
					else
					{
						if (this._allCurrentCellId > 0)
						{
							this.InventoryView.DropObject.SetActive(false);
						}
						base.gameObject.transform.parent = this.Cells[this.ValidCellId].BuildingPlace.transform;
						base.gameObject.transform.localPosition = Vector3.zero;
						this.InventoryCells = this.GetBuildingCellsUnchecked(this.ValidCellId);
						foreach (UiBuilderCellView current in this.Cells)
						{
							current.Background.color = Color.white;
						}
						foreach (int current2 in this.InventoryCells)
						{
							this.Cells[current2].IsBusy = true;
						}
						this.SetObjects(false);
					}
				}
				return;
			}
			// A scaffold still present after construction has ended is confirmed by the press
			// instead of starting a pick-up.
			if (this.Building != null && !this.Building.CheckIsUnderConstruction() && this.ConstructionObject != null)
			{
				if (!this._isConstructionConfirmed)
				{
					this.ConfirmConstruction();
				}
				return;
			}
			if (this.IsFriend)
			{
				return;
			}
			this._pressed = pressed;
			if (!this._pressed && this.FxArrowUpAnimation != null && this.FxArrowUpAnimation.IsPlaying)
			{
				this.FxArrowUpAnimation.Stop();
			}
			// Releasing a quick drag accepts the last free spot; otherwise the building springs to
			// the current cell and waits for the panel.
			if (!this._pressed && this.IsDrag)
			{
				if (this.QuickDrag && this.Building != null)
				{
					this.CurrentCellId = this.ValidCellId;
					this.SpringToValidPosition();
					this.AcceptBuildingOnQuickDrag();
				}
				else
				{
					this.SpringToCurrentPosition();
				}
			}
			if (this.Building == null || this.Building.CheckIsUnderConstruction() || (!NGUITools.IsChild(this.DragObjectPlace.transform, base.transform) && this.DragObjectPlace.transform.childCount != 0))
			{
				return;
			}
			if (this._pressed && !this.IsDrag)
			{
				this._time = 0.0;
			}
		}

		/// <summary>
		/// Springs DragObjectPlace to CurrentCellId with the shared cell-to-position math, then
		/// refreshes the accept button at once rather than after the spring arrives.
		/// </summary>
		private void SpringToCurrentPosition()
		{
			var a = this._sizeCell * (this.SizeMap[0] - 1) / 2f -
			        (this.SizeMap[0] - 1 - this.CurrentCellId % this.SizeMap[0]) * this._sizeCell;
			var y = this._sizeCell * (this.SizeMap[1] - 1) / 2f -
			        this.CurrentCellId / this.SizeMap[0] * this._sizeCell;
			var vector3 = new Vector3(a, y, 0f);
			var component = this.DragObjectPlace.GetComponent<SpringPositionTotemRush>();
			component.target = vector3;
			component.enabled = true;
			this.OnSpringPositionFinished();
		}

		/// <summary>
		/// Same as SpringToCurrentPosition but targets ValidCellId.
		/// </summary>
		private void SpringToValidPosition()
		{
			var a = this._sizeCell * (this.SizeMap[0] - 1) / 2f -
			        (this.SizeMap[0] - 1 - this.ValidCellId % this.SizeMap[0]) * this._sizeCell;
			var y = this._sizeCell * (this.SizeMap[1] - 1) / 2f -
			        this.ValidCellId / this.SizeMap[0] * this._sizeCell;
			var vector3 = new Vector3(a, y, 0f);
			var component = this.DragObjectPlace.GetComponent<SpringPositionTotemRush>();
			component.target = vector3;
			component.enabled = true;
			this.OnSpringPositionFinished();
		}

		/// <summary>
		/// Only this building's own drag object returns to the inventory, and only when it is not
		/// an illusion.
		/// </summary>
		private void OnDropItem(GameObject go, GameObject draggedObject)
		{
			if (!(this.DragObject.gameObject != draggedObject) && string.IsNullOrEmpty(this.BuildingView.IllusionFor))
			{
				this.InventoryView.DropObject.SetActive(false);
				this.InventoryView.Add(this);
			}
		}

		/// <summary>
		/// Checks the footprint from startCellId column by column, stepping by SizeMap[0] down each
		/// column. Width 2, height 2 from 23 on a 10-wide map checks 23, 33, 24, 34. Inventory mode
		/// uses the cells' IsBusy flags; otherwise the fetched busy list and the highlighted set
		/// decide, and a negative start is never free.
		/// </summary>
		public bool CheckCellsIsFree(int startCellId)
		{
			if (startCellId < 0)
			{
				return false;
			}
			for (int i = startCellId; i < startCellId + this._sizeBuilding[0]; i++)
			{
				for (int j = i; j < i + this._sizeBuilding[1] * this.SizeMap[0]; j += this.SizeMap[0])
				{
					if (this.InventoryMode)
					{
						if (this.Cells[j].IsBusy)
						{
							return false;
						}
					}
					else if (this._busyCells != null && (this._busyCells.Contains(j) || (this.UiBuilderView.HighlightedCells != null && !this.UiBuilderView.HighlightedCells.Contains(j))))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Moves the shared footprint highlight to the anchor cell and colours it green when free
		/// or red when busy, creating or reusing the highlighter for the view's name on first use.
		/// The footprint's cell list goes to CityManager, in quick drag only while dragging.
		/// </summary>
		private void FillBuildingBorders(bool isNeedColorChange = false)
		{
			if (this._cellHighlighter == null)
			{
				if (this.BuildingView == null)
				{
					this.BuildingView = this.StateManager.Views.BuilderMapsView["0"].BuildingsView[this.BuildingTemplate.Id];
				}
				// Without a highlighter named by the BuildingView, the 1x1 one is used.
				string text = "zone_highlighter_1x1_mod";
				if (!string.IsNullOrEmpty(this.BuildingView.Highlighter))
				{
					text = this.BuildingView.Highlighter;
				}
				if (!this.UiBuilderView.BuildingHighlighters.ContainsKey(text))
				{
					ContentView contentView = this.StateManager.Views.ContentsView[text];
					GameObject original = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate(UnityEngine.Object obj)
					{
					}, false) as GameObject;
					this.UiBuilderView.BuildingHighlighters[text] = NGUITools.AddChild(base.gameObject, original).GetComponent<ZoneHighlighterController>();
					this._cellHighlighter = this.UiBuilderView.BuildingHighlighters[text];
				}
				else
				{
					this._cellHighlighter = this.UiBuilderView.BuildingHighlighters[text];
				}
				this._cellHighlighter.SetColor(this._cellFreeColor, true);
			}
			bool flag = false;
			List<int> list = new List<int>();
			// Anchor: NewCellId when it is above zero and no drag is running, otherwise
			// CurrentCellId.
			int num = (this.NewCellId <= 0 || this.IsDrag) ? this.CurrentCellId : this.NewCellId;
			for (int i = num; i < num + this._sizeBuilding[0]; i++)
			{
				for (int j = i; j < i + this._sizeBuilding[1] * this.SizeMap[0]; j += this.SizeMap[0])
				{
					list.Add(j);
					// Reparenting to a new anchor cell forces a colour update even when the caller
					// did not ask for one.
					if (i == num && j == i && this._cellHighlighter.transform.parent != this.UiBuilderView.Cells[num].transform)
					{
						this._cellHighlighter.transform.parent = this.UiBuilderView.Cells[num].transform;
						this._cellHighlighter.transform.localPosition = Vector3.zero;
						isNeedColorChange = true;
					}
					if (!this.CheckCellsIsFree(num))
					{
						flag = true;
					}
				}
			}
			if (this.QuickDrag)
			{
				if (this.IsDrag)
				{
					this.UiBuilderView.CityManager.UpdateFloatingInfo(list);
				}
			}
			else
			{
				this.UiBuilderView.CityManager.UpdateFloatingInfo(list);
			}
			if (!isNeedColorChange)
			{
				return;
			}
			if (flag)
			{
				this._cellHighlighter.SetColor(this._cellBusyColor, true);
			}
			else
			{
				this._cellHighlighter.SetColor(this._cellFreeColor, true);
			}
			// The move and buy panels follow the anchor cell only when the colour is updated.
			this.ChangeDraggablePanelParent(num);
			this.ChangeBuyPanelPosition(num);
		}

		/// <summary>
		/// Like GetCurrentCellId, but returns -1 when the raw column or row is negative or beyond
		/// the map size before clamping.
		/// </summary>
		protected int GetAllCurrentCellId()
		{
			int num = this.SizeMap[0] - 1 - (int)((this._sizeCell * (this.SizeMap[0] - 1) / 2f - this.DragObjectPlace.transform.localPosition.x - this.SpriteBuilding.bounds.size.x / 2f + this._sizeCell / 2f) / this._sizeCell);
			int num2 = (int)((this._sizeCell * (this.SizeMap[1] - 1) / 2f - this.DragObjectPlace.transform.localPosition.y + this._sizeCell / 2f) / this._sizeCell);
			if (num < 0 || num > this.SizeMap[0])
			{
				return -1;
			}
			if (num2 < 0 || num2 > this.SizeMap[1])
			{
				return -1;
			}
			num = Math.Min(Math.Max(0, num), this.SizeMap[0] - this._sizeBuilding[0]);
			num2 = Math.Min(Math.Max(0, num2), this.SizeMap[1] - this._sizeBuilding[1]);
			// Rows use SizeMap[0] as the stride, matching the position math above.
			return num + num2 * this.SizeMap[0];
		}

		/// <summary>
		/// Inverts the cell-to-position math on DragObjectPlace's position, then clamps so the
		/// footprint stays on the map. With SizeMap [10, 8], _sizeCell 100, a sprite bounds width
		/// of 100 and position (-150, 150): column 9 - (int)(600 / 100) = 3, row (int)(250 / 100) =
		/// 2, so cell 23.
		/// </summary>
		protected int GetCurrentCellId()
		{
			int num = this.SizeMap[0] - 1 - (int)((this._sizeCell * (this.SizeMap[0] - 1) / 2f - this.DragObjectPlace.transform.localPosition.x - this.SpriteBuilding.bounds.size.x / 2f + this._sizeCell / 2f) / this._sizeCell);
			int num2 = (int)((this._sizeCell * (this.SizeMap[1] - 1) / 2f - this.DragObjectPlace.transform.localPosition.y + this._sizeCell / 2f) / this._sizeCell);
			num = Math.Min(Math.Max(0, num), this.SizeMap[0] - this._sizeBuilding[0]);
			num2 = Math.Min(Math.Max(0, num2), this.SizeMap[1] - this._sizeBuilding[1]);
			return num + num2 * this.SizeMap[0];
		}

		/// <summary>
		/// Records the drag state; starting a drag in inventory mode also shows the inventory drop
		/// target.
		/// </summary>
		public void SetDrag(bool enable)
		{
			if (enable != this.IsDrag && enable && this.InventoryMode)
			{
				this.InventoryView.DropObject.SetActive(enable);
			}
			this.IsDrag = enable;
			this.SetDragCamera(!this.IsDrag, true);
		}

		/// <summary>
		/// Recreates the scaffold for a building still under construction or almost done, with
		/// particles stopped, and plays it out at once when almost completed.
		/// </summary>
		public void CreateConstructionObjectOnMatch3Layer()
		{
			bool flag = this.Building.CheckIsUnderConstruction();
			bool flag2 = this.Building.CheckAlmostCompleted();
			if (flag || flag2)
			{
				this.CreateConstructionObjectInstant(false);
				this.StartParticleGenerators(false);
				if (flag2)
				{
					this.ConstructionOut();
				}
			}
		}

		/// <summary>
		/// Re-evaluates the upgrade sign about once a second: in inventory mode it is hidden,
		/// otherwise it shows when an upgrade is allowed, the building is on the grid and idle, and
		/// the map has a free construction slot.
		/// </summary>
		private void UpdateUpgradeSign()
		{
			if (this._upgradeSignRefreshCounter > 0f)
			{
				this._upgradeSignRefreshCounter -= Time.deltaTime;
				return;
			}
			if (this.InventoryMode)
			{
				if (this.UpgradeSign != null && this.UpgradeSign.Enabled)
				{
					this.UpgradeSign.Enable(false);
				}
			}
			else if (this.UpgradeSign != null)
			{
				bool flag = this.CheckAllowUpgrade() && !this.OnAir && this.StateManager.Player.BuilderMaps["0"].CurrentConstructions.CheckFreeConstruction() && !this.Building.CheckIsUnderConstruction();
				if (flag != this.UpgradeSign.Enabled)
				{
					this.UpgradeSign.Enable(flag);
				}
			}
			this._upgradeSignRefreshCounter = 1f;
		}

		/// <summary>
		/// Per-frame order: upgrade sign, highlight, then pointer locking or inventory mode take
		/// over the frame when active. Otherwise the cell follows a pressed drag, an almost
		/// completed building is completed, a missing construction view is created, and quick-drag
		/// or press logic runs; a template goes to OnUpdate.
		/// </summary>
		private void Update()
		{
			if (!this.Initialized)
			{
				return;
			}
			this.UpdateUpgradeSign();
			this.PaintCellsOnUpdate();
			if (this.LockToMouseOnUpdate())
			{
				return;
			}
			if (this.OnInventoryModeUpdate())
			{
				return;
			}
			if (this._pressed && this.IsDrag)
			{
				this.CurrentCellId = this.GetCurrentCellId();
			}
			if (this.Building != null)
			{
				// Completion is driven from here each frame once the model reports the building
				// almost completed.
				if (this.Building.CheckAlmostCompleted())
				{
					this.Building.Complete();
					this.ConstructionOut();
				}
				if (!this.Building.CheckCompleted() && this._uiConstructionView == null && (this.BuildingView.BuildType != "multiply" || this.BuildingTemplate.Levels[this.Building.NextLevelId()].BuildTime > 2))
				{
					this.CreateConstructionView();
				}
				if (this.IsClickLocked)
				{
					return;
				}
				if (this.QuickDrag)
				{
					this.OnBaseModeUpdate();
					return;
				}
				this.PressedOnUpdate();
				return;
			}
			else
			{
				this.OnUpdate();
			}
		}

		/// <summary>
		/// The highlight is shown while lifted or selected for the owner; otherwise it is hidden
		/// over 0.5 s and released.
		/// </summary>
		private void PaintCellsOnUpdate()
		{
			if ((this.OnAir || this.IsSelected) && !this.IsFriend)
			{
				this.FillBuildingBorders(false);
			}
			else if (this._cellHighlighter != null)
			{
				this._cellHighlighter.Hide(0.5f);
				this._cellHighlighter = null;
			}
		}
		
		public void ColliderScaleUp()
		{
			if (!this._colliderUpscaled)
			{
				this._colliderUpscaled = true;
			}
		}

		/// <summary>
		/// Runs the hold-to-pick timer for the move-panel flow and hides the HUD on a press
		/// elsewhere. After 0.5 s held with an empty DragObjectPlace the building is picked up:
		/// HUDs hide, the pick animation and sounds play, and it lifts off.
		/// </summary>
		private bool PressedOnUpdate()
		{
			if (this._pressed && this.Building != null && !this.Building.CheckIsUnderConstruction() && !this.IsFriend && !this._isAnimationPlaying && !this.IsDrag)
			{
				this._time += (double)Time.deltaTime;
				if (this._time > 0.15000000596046448 && this.FxArrowUpAnimation != null && !this.FxArrowUpAnimation.IsPlaying)
				{
					this.FxArrowUpAnimation.Play();
				}
				if (this._time > 0.5 && this.DragObjectPlace.transform.childCount == 0)
				{
					if (this._recoverViewProgress != null)
					{
						UnityEngine.Object.Destroy(this._recoverViewProgress.gameObject);
					}
					this._recoverViewProgress = null;
					if (this.FxArrowUpAnimation != null)
					{
						this.FxArrowUpAnimation.Stop();
					}
					// Another building already in the air cancels this press.
					foreach (UiBuildingView current in this.UiBuilderView.Buildings.Values)
					{
						if (current.OnAir)
						{
							this._time = 0.0;
							this._pressed = false;
							return true;
						}
					}
					this.UiBuildingButtonsHudView.Hide();
					if (this.UiBuildingResourceTooltipView != null)
					{
						this.UiBuildingResourceTooltipView.EnableTooltip(false);
					}
					this.ColliderScaleUp();
					base.GetComponent<Animator>().Play("Building_Pick");
					string randomSound = this.GetRandomSound(this.BuildingView.PickSoundFx);
					if (!string.IsNullOrEmpty(randomSound))
					{
						this.StateManager.SoundManager.PlayFxSound(randomSound, ChannelType.Center, LoopType.None, -1f, 1f);
					}
					if (!string.IsNullOrEmpty(this.BuildingView.UniqueSoundFX))
					{
						this.StateManager.SoundManager.PlayFxSound(this.BuildingView.UniqueSoundFX, ChannelType.Center, LoopType.None, -1f, 1f);
					}
					this._isAnimationPlaying = true;
					this.SetObjects(true);
					foreach (UiBuildingView current2 in this.Buildings.Values)
					{
						current2.HideHud(true);
					}
				}
			}
			else
			{
				this._time = 0.0;
			}
			// A press elsewhere hides the HUD and, during an unconfirmed move, sends the building
			// back.
			if (this.IsTouchOrMousePressed() && this.CheckClick(this.DisableClickGameObjects))
			{
				this.UiBuildingButtonsHudView.Hide();
				if (this.IsDrag && !this._isAnimationPlaying)
				{
					this.CancelButtonClick(null);
				}
			}
			return false;
		}

		private bool IsTouchOrMousePressed()
		{
			return UICamera.activeTouches.Count > 0 || Input.GetMouseButton(0);
		}

		/// <summary>
		/// While the button or a touch is held, converts the pointer to UI space and moves
		/// DragObjectPlace with the stored grab offset. With manualHeight 1000, aspect 1.6 and
		/// pixel adjustment 1, the pointer at (800, 500) maps to (0, 0) before the offsets. On
		/// release locking ends and, outside quick drag, the building springs to its cell.
		/// </summary>
		private bool LockToMouseOnUpdate()
		{
			if (this.LockToMouse)
			{
				bool mouseButton = Input.GetMouseButton(0);
				bool flag = Input.touchCount > 0;
				if (mouseButton || flag)
				{
					if (this._uiRoot == null)
					{
						this._uiRoot = UIRoot.list[0];
					}
					Vector3 vector = Vector3.zero;
					if (mouseButton)
					{
						vector = Input.mousePosition * this._uiRoot.pixelSizeAdjustment;
					}
					if (flag)
					{
						vector = Input.GetTouch(0).position * this._uiRoot.pixelSizeAdjustment;
					}
					float num = (float)this._uiRoot.manualHeight * 0.5f;
					vector.x -= num * UICamera.mainCamera.aspect;
					vector.y -= num;
					vector.x -= this._dragContentOffset.x;
					this.DragObjectPlace.transform.localPosition = vector + this._dragContentInitDiff;
					this.CurrentCellId = this.GetCurrentCellId();
					// In quick drag ValidCellId follows only free footprints, so the last free
					// spot is remembered.
					if (!this.InventoryMode && this.QuickDrag)
					{
						this._allCurrentCellId = this.GetAllCurrentCellId();
						if (this.CheckCellsIsFree(this.CurrentCellId))
						{
							this.ValidCellId = this.CurrentCellId;
						}
					}
					return true;
				}
				this.LockToMouse = false;
				if (!this.QuickDrag)
				{
					this.SpringToCurrentPosition();
				}
			}
			return false;
		}

		/// <summary>
		/// Inventory-mode frame: hides the HUD on a press elsewhere, keeps the tooltip hidden,
		/// tracks the cells while dragging, keeps ValidCellId on free footprints, lazily creates
		/// the scaffold, and runs OnUpdate; returning true ends Update's frame.
		/// </summary>
		private bool OnInventoryModeUpdate()
		{
			if (this.InventoryMode)
			{
				if (UICamera.touchCount > 0 && this.CheckClick(this.DisableClickGameObjects) && !this.UiBuildingButtonsHudView.InfoPanel)
				{
					this.UiBuildingButtonsHudView.Hide();
				}
				if (this.UiBuildingResourceTooltipView != null && this.UiBuildingResourceTooltipView.gameObject.activeSelf)
				{
					this.UiBuildingResourceTooltipView.EnableTooltip(false);
				}
				if (this.IsDrag)
				{
					this.CurrentCellId = this.GetCurrentCellId();
				}
				if (this.IsDrag)
				{
					this._allCurrentCellId = this.GetAllCurrentCellId();
				}

				if (this.CheckCellsIsFree(this.CurrentCellId))
				{
					this.ValidCellId = this.CurrentCellId;
				}
				if (this.ConstructionObject == null)
				{
					bool flag = this.Building.CheckIsUnderConstruction();
					bool flag2 = this.Building.CheckAlmostCompleted();
					if (flag || flag2)
					{
						this.CreateConstructionObject(true);
						this.StartParticleGenerators(false);
					}
				}
				this.OnUpdate();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Quick-drag frame outside inventory mode: a press elsewhere hides the HUD and deselects,
		/// the scaffold is created lazily, and OnUpdate runs.
		/// </summary>
		private bool OnBaseModeUpdate()
		{
			if (!this.InventoryMode)
			{
				if (UICamera.touchCount > 0 && this.CheckClick(this.DisableClickGameObjects) && !this.UiBuildingButtonsHudView.InfoPanel)
				{
					this.UiBuildingButtonsHudView.Hide();
					this.IsSelected = false;
				}
				if (this.ConstructionObject == null)
				{
					bool flag = this.Building.CheckIsUnderConstruction();
					bool flag2 = this.Building.CheckAlmostCompleted();
					if (flag || flag2)
					{
						this.CreateConstructionObject(true);
						this.StartParticleGenerators(false);
					}
				}
				this.OnUpdate();
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when none of the given objects is pressed, meaning the press landed somewhere else.
		/// </summary>
		private bool CheckClick(List<GameObject> gameObjects)
		{
			foreach (GameObject current in gameObjects)
			{
				if (UICamera.IsPressed(current))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Per-frame hook for subclasses; the base does nothing.
		/// </summary>
		protected virtual void OnUpdate()
		{
		}

		/// <summary>
		/// Detaches events and hooks through OnDestroyed, then destroys the whole GameObject.
		/// </summary>
		public void DoDestroy()
		{
			this.OnDestroyed();
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
