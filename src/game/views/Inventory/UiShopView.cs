/*
 * Runs the building shop window. Init groups the shop buildings of builder map "0" by category and
 * orders each group by a priority taken from its requirements. It then spawns one
 * UiShopItemSelector per building into a UIGrid for each known category. SwitchState shows the
 * grid of the chosen category and hides the others, and UpdateItemsScroll re-lays the items out,
 * by resetting a UIScrollView on desktop or by aiming a viewport camera on mobile. Show and Hide
 * move the window in and out with animations, and buying a building hides it. Badge counts and
 * mobile resource labels follow model events that Init attaches and OnDestroyed detaches.
 */
namespace Assets.game.views.Inventory
{
    #region

    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Assets.framework;
    using Assets.framework.core;
    using assets.framework.core.events;
    using assets.framework.core.factories;
    using Assets.framework.models;
    using Assets.framework.models.buildings;
    using Assets.framework.models.map;
    using Assets.framework.models.requirement;
    using assets.framework.models.requirement;
    using assets.framework.models.resources.limitedResources;
    using assets.framework.models.resources.staticResources;
    using Assets.game.Components.Resources;
    using Assets.game.modelsView.buildings;
    using Assets.game.stateManager;
    using Assets.game.views.Builder;
    using Assets.game.views.Buttons;
    using Assets.game.views.requirements.requirementStrings;

    using UnityEngine;

    #endregion

    public class UiShopView : UiView
    {
        #region Fields

        /// <summary>
        /// Prefab added once per shop building in InstantiateBuildings.
        /// </summary>
        public GameObject ShopItemViewPrefab;
        public GameObject TileShopItemViewPrefab;
        /// <summary>
        /// Parent of the per-category grids; on desktop its UIScrollView is reset whenever the
        /// category or the layout changes.
        /// </summary>
        public GameObject ScrollPlace;

        /// <summary>
        /// Desktop only: parent for the building-limit view that Init adds.
        /// </summary>
        public GameObject DefLimitViewPlacer;
        public GameObject UiLimitedResourceUncountableViewPrefab;
        /// <summary>
        /// Enabled by PlayShow when the shop appears and disabled again in OnHide.
        /// </summary>
        public Collider CloseCollider;

        /// <summary>
        /// Init binds these to the ids "economics" and "defence" and routes their clicks to
        /// OnBtnClicked.
        /// </summary>
        public UiShopCategoryButtonView EconomyButtonView;
        public UiShopCategoryButtonView DefenceButtonView;
        public UiButtonController CloseButton;

        public UILabel ShopTitleLabel;
        public GameObject ShopButtonPlacer;

        public UIDragScrollView BackgroundDragScrollView;

        /// <summary>
        /// Mobile-only resource labels, filled by InitResources and refreshed by OnResourceChanged.
        /// </summary>
        public UILabel DefenceAmountLabel;
        public UILabel CrystalsAmountLabel;
        public UILabel FoodAmountLabel;

        /// <summary>
        /// On mobile, SetCameraStartPosition resizes this to exactly one grid cell.
        /// </summary>
        public UIWidget ItemBounds;
        /// <summary>
        /// Mobile drag area; the width or height of its widget decides how many cells fit before
        /// dragging is turned on.
        /// </summary>
        public UIDragCamera Draggable;

        /// <summary>
        /// Mobile viewport setup: PrepareViewPort enables these, and SetCameraStartPosition aims
        /// the camera at the active grid.
        /// </summary>
        public UIDraggableCamera ViewPortDragCamera;
        public UIViewport ViewPort;
        public Camera ViewPortCamera;
        public UIWidget AnchorTarget;

        /// <summary>
        /// Invoked from OnDestroyed with the category that was open last.
        /// </summary>
        public Action<string> OnChangeCategory;
        public Action OnShopDestroyed;

        /// <summary>
        /// One UIGrid per known category, created in InstantiateBuildings; SwitchState activates
        /// only the one whose key matches.
        /// </summary>
        private readonly Dictionary<string, UIGrid> _categoryViews = new Dictionary<string, UIGrid>();
        private UiMainScreenView _mainScreenView;


        /// <summary>
        /// Maps each category id to its button, so SwitchState can set icon and arrow for every
        /// grid key.
        /// </summary>
        private Dictionary<string, UiShopCategoryButtonView> _categoryButton =
            new Dictionary<string, UiShopCategoryButtonView>();

        private UISprite _currentSpriteState;
        /// <summary>
        /// Item views grouped by category. SetActiveDrag and SwitchState walk one category's list,
        /// and UpdateItemsScroll walks all of them.
        /// </summary>
        private Dictionary<string, List<UiShopItemSelector>> _categoryItemsViews = new Dictionary<string, List<UiShopItemSelector>>();
        /// <summary>
        /// Id of the building to highlight; when _lockUnmarkedItems is set, buildings with any
        /// other id are locked.
        /// </summary>
        private string _markedItem;
        /// <summary>
        /// Category whose button shows an arrow while it is not the active one; set from the
        /// "MarkCategory" param or from the category that holds _markedItem.
        /// </summary>
        private string _markedCategory;
        /// <summary>
        /// Once a "LockUnmarked" param sets this, it stays true until Show runs with
        /// cleanMarkedItems true.
        /// </summary>
        private bool _lockUnmarkedItems;

        /// <summary>
        /// Category ids the shop knows. Buildings in other categories get no grid, and the first
        /// entry is the default category.
        /// </summary>
        private List<string> _categoriesList;

        #endregion

        #region Properties

        /// <summary>
        /// True between Show and Hide. Hide returns early while it is false, and ShowWithParams
        /// calls Show only while it is false.
        /// </summary>
        public bool IsShow { get; private set; }

        /// <summary>
        /// Clip names chosen in Init by ScreenInfo.IsMobile.
        /// </summary>
        public string ShowAnimation { get; protected set; }

        public string HideAnimation { get; protected set; }
        /// <summary>
        /// Every item view created, across all categories, so UpdateItems can refresh highlight and
        /// lock state in one pass.
        /// </summary>
        private List<UiShopItemSelector> _shopItemsList = new List<UiShopItemSelector>();
        #endregion

        /// <summary>
        /// Caches the Animation and parks the window far above the screen until PlayShow moves it
        /// to the origin.
        /// </summary>
        private void Awake()
        {
            _animation = GetComponent<Animation>();
            transform.localPosition = Vector3.up * 10000;

            // When an anchor target is set, it is sized to the screen size in pixels.
            if (AnchorTarget != null)
            {
                Vector2 st = ScreenInfo.GetPixelScreenSizes();
                AnchorTarget.SetDimensions((int) st.x, (int) st.y);
            }
        }

        /// <summary>
        /// Order matters here. Buttons and params come first, because the item views read
        /// _markedItem and _lockUnmarkedItems when they are built. Event hooks follow, and the
        /// first layout runs last, delayed on mobile until the viewport is ready.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            ShowAnimation = ScreenInfo.IsMobile ? "Show_UIShopView_Mobile" : "Show_UIShopView";
            HideAnimation = ScreenInfo.IsMobile ? "Hide_UIShopView_Mobile" : "Hide_UIShopView";

            // With no "currentCategory" param, this order makes the shop open on "economics".
            _categoriesList = new List<string> { "economics", "defence" };

            EconomyButtonView.Init(StateManager, "economics");

            EconomyButtonView.OnClickAction += this.OnBtnClicked;

            DefenceButtonView.Init(StateManager, "defence");

            DefenceButtonView.OnClickAction += this.OnBtnClicked;

            _categoryButton["economics"] = EconomyButtonView;
            _categoryButton["defence"] = DefenceButtonView;
            // Param must hold "builderView" and "buildButton"; MarkItem and LockUnmarked are read
            // before InstantiateBuildings so the first UpdateView already applies them.
            this._uiBuilderView = this.Param["builderView"] as UiBuilderView;

            if (Param.ContainsKey("currentCategory"))
            {
                this._currentCategoryName = Param["currentCategory"] as string;
            }

            if (Param.ContainsKey("MarkItem"))
            {
                this._markedItem = Param["MarkItem"] as string;
            }

            if (Param.ContainsKey("LockUnmarked"))
            {
                // Only the presence of the key matters, not its value.
                _lockUnmarkedItems = true;
            }

            if (string.IsNullOrEmpty(this._currentCategoryName))
            {
                _currentCategoryName = _categoriesList[0];
            }

            _buildButton = GetParam<UiBuildButton>("buildButton");

            _buildButton.SetAmountAllowBuildings();

            // Only builder map "0" is used, both here and for the views read in SortedBuildings
            // and GetAmountAllowBuildings.
            this._builderMap = StateManager.Player.BuilderMaps["0"];
            var buildingCategories = new Dictionary<string, List<BuildingTemplate>>();
            this._buildingTemplates = _builderMap.Buildings;

            // SortedBuildings fills buildingCategories in priority order, and InstantiateBuildings
            // then builds each known category's grid in that order.
            SortedBuildings(StateManager, ref buildingCategories);
            InstantiateBuildings(StateManager, buildingCategories);

            // Buying any building template closes the shop through OnBoughtBuilding.
            _builderMap.Event.Attach(_buildingTemplates.BuildingTemplateEvent.bought, OnBoughtBuilding, "*UiShopView -> Init");
            if (!ScreenInfo.IsMobile)
            {
                GameObject go = NGUITools.AddChild(DefLimitViewPlacer, UiLimitedResourceUncountableViewPrefab);
                go.GetComponent<UiLimitedResourceUncountableView>().Init(StateManager, StateManager.Player.LimitedResources["buildings"]);
            }

            CloseButton.Init(StateManager);
            // The close button reaches CloseShop, so while the tutorial runs it does nothing.
            UIEventListener.Get(CloseButton.gameObject).onClickCustom += this.OnClosePressed;
            // Badge counts are computed here and again each time a construction completes or a
            // template is bought.
            SetAmountAllowBuildings();
            _builderMap.Event.Attach(_builderMap.BuilderMapEvent.CurrentConstructionEvent.Complete, CurrentConstructionCompleted, "UiBuildButton->Init");
            _builderMap.Event.Attach(_builderMap.BuilderMapEvent.BuildingTemplateEvent.bought, CurrentConstructionCompleted, "UiBuildButton->Init");

            ScreenInfo.OnOrientationChange += OnResolutionChange;

            InitResources();
            // On mobile the first SwitchState and layout wait in DelayedReposition, which enables
            // the viewport first; desktop lays out at once.
            if (ScreenInfo.IsMobile)
            {
                StartCoroutine(DelayedReposition());
            }
            else
            {
                SwitchState(_currentCategoryName, false);
                UpdateItemsScroll();
            }
        }

        /// <summary>
        /// Enables the viewport, waits 0.3 seconds, then selects the category and lays the items
        /// out.
        /// </summary>
        private IEnumerator DelayedReposition()
        {
            PrepareViewPort();
            yield return new WaitForSeconds(0.3f);
            this.SwitchState(_currentCategoryName, false);
            this.UpdateItemsScroll();
        }

        private void PrepareViewPort()
        {
            this.ViewPort.sourceCamera = this.StateManager.Display.UIMainCamera;
            this.ViewPortCamera.enabled = true;
            this.ViewPort.enabled = true;
            this.ViewPortDragCamera.enabled = true;
        }

        /// <summary>
        /// Mobile only. Sizes the grid cells for the current orientation and decides whether the
        /// grid needs dragging. It then places the viewport camera on the first item or on the grid
        /// centre.
        /// </summary>
        private void SetCameraStartPosition(string category)
        {
            if (!ScreenInfo.IsMobile)
            {
                return;
            }
            UIGrid grid = this._categoryViews[category];

            // SET WIDTH AND HEIGHT OF ELEMENT TO THE MATCH SIZE OF RESOURCE VIEW
            grid.cellHeight = ScreenInfo.IsHorizontal ? 650 : 350;
            grid.cellWidth = ScreenInfo.IsHorizontal ? 490 : 1130;
            grid.arrangement = ScreenInfo.IsHorizontal ? UIGrid.Arrangement.Horizontal : UIGrid.Arrangement.Vertical;

            // SCROLL AREA SIZE
            UIWidget wid = Draggable.GetComponent<UIWidget>();
            // Counts the whole cells that fit along the scroll axis. For example, a horizontal
            // layout with a 1470-wide widget and 490-wide cells gives 3, so a fourth item makes
            // the grid movable.
            int size = (ScreenInfo.IsHorizontal ? wid.width : wid.height) / (ScreenInfo.IsHorizontal ? (int)grid.cellWidth : (int)grid.cellHeight);


            // The drag camera is bounded by the grid and moves along one axis only: x when
            // horizontal, y otherwise.
            this.ViewPortDragCamera.rootForBounds = grid.transform;
            this.ViewPortDragCamera.scale = ScreenInfo.IsHorizontal ? Vector2.right : Vector2.up;
            /* size of drag is matched with size of resource view*/

            ItemBounds.width = (int)grid.cellWidth;
            ItemBounds.height = (int)grid.cellHeight;


            // With more items than fit, dragging is turned on and the grid is pivoted left;
            // otherwise dragging is off and the grid stays centred.
            bool setMoveble = grid.transform.childCount > size;
            this.SetActiveDrag(category, setMoveble);
            grid.pivot = setMoveble ? UIWidget.Pivot.Left : UIWidget.Pivot.Center;

            // Reposition runs after cell size, arrangement and pivot change, so the children are
            // placed with the new values.
            grid.Reposition();

            if (grid.transform.childCount > 0)
            {
                // Disabling any running SpringPosition stops it from moving the camera after it is
                // placed below.
                SpringPosition springPosition = this.ViewPortCamera.GetComponent<SpringPosition>();
                if (springPosition != null)
                {
                    springPosition.enabled = false;
                }

                Transform cameraTransform = this.ViewPortCamera.transform;

                if (setMoveble)
                {
                    // Movement is half the viewport span minus half a cell. With a 1000-wide span
                    // and 490-wide cells that is 500 - 245 = 255, so the camera sits 255 past the
                    // first item and that item lands at the leading edge.
                    Vector3 distance = this.ViewPort.topLeft.localPosition - ViewPort.bottomRight.localPosition;
                    float movement =
                        Mathf.Abs(ScreenInfo.IsHorizontal ? distance.x : distance.y) / 2 -
                        ((ScreenInfo.IsHorizontal ? grid.cellWidth : grid.cellHeight) / 2);

                    cameraTransform.position = grid.transform.GetChild(0).transform.position;
                    cameraTransform.localPosition += (ScreenInfo.IsHorizontal ? Vector3.right : Vector3.down) * movement;
                }
                else
                {
                    // A grid that fits is shown centred on the grid's own position.
                    cameraTransform.position = grid.transform.position;
                }
            }
        }

        /// <summary>
        /// Turns dragging on or off for the drag area and for both the horizontal and vertical
        /// layout of every item in the category.
        /// </summary>
        private void SetActiveDrag(string category, bool active)
        {
            this.Draggable.enabled = active;

            foreach (UiShopItemSelector item in this._categoryItemsViews[category])
            {
                item.HorizontalItem.DragCamera.enabled = active;
                item.VerticalItem.DragCamera.enabled = active;
            }
        }

        /// <summary>
        /// Mobile-only resource models, assigned by InitResources and detached in OnDestroyed under
        /// the same IsMobile check.
        /// </summary>
        private LimitedResource _foodResource;
        private StaticResource _crystalsResource;
        private LimitedResource _defenceResource;

        private void InitResources()
        {
            if (!ScreenInfo.IsMobile)
            {
                return;
            }
            this._foodResource = StateManager.Player.LimitedResources["food"];
            this._defenceResource = StateManager.Player.LimitedResources["buildings"];
            this._crystalsResource = StateManager.Player.StaticResources["crystals"];

            this.FoodAmountLabel.text = this._foodResource.Amount.ToString();
            // Shows free capacity over total capacity: with Maximum 10, Boost 2 and Amount 4 the
            // label reads "8/12".
            this.DefenceAmountLabel.text = (this._defenceResource.Maximum + this._defenceResource.Boost - this._defenceResource.Amount) + "/" + (this._defenceResource.Maximum + this._defenceResource.Boost);

            this.CrystalsAmountLabel.text = this._crystalsResource.Amount.ToString();

            // All three resources report changes to one handler, which refreshes every label.
            this._foodResource.Event.Attach(
                    this._foodResource.LimitedResourceEvent.changed, this.OnResourceChanged, "*UiShopView -> Init");

            this._defenceResource.Event.Attach(this._defenceResource.LimitedResourceEvent.changed, OnResourceChanged, "*UiShopView -> Init");

            this._crystalsResource.Event.Attach(
                    this._crystalsResource.ResourceEvent.changed, this.OnResourceChanged, "*UiShopView -> Init");
        }

        /// <summary>
        /// Rewrites all three labels, whichever resource raised the event.
        /// </summary>
        protected virtual void OnResourceChanged(CoreParams cp, IModelParams modelParams)
        {
            this.FoodAmountLabel.text = this._foodResource.Amount.ToString();
            this.DefenceAmountLabel.text = (this._defenceResource.Maximum + this._defenceResource.Boost - this._defenceResource.Amount) + "/" + (this._defenceResource.Maximum + this._defenceResource.Boost);

            this.CrystalsAmountLabel.text = this._crystalsResource.Amount.ToString();
        }

        /// <summary>
        /// Re-laying the items after an orientation change makes mobile recompute cell sizes for
        /// the new orientation.
        /// </summary>
        private void OnResolutionChange()
        {
            UpdateItemsScroll();
        }

        /// <summary>
        /// Refreshes or reopens the shop with new options. It takes the same keys as Init plus
        /// "MarkCategory", and any key that is absent keeps its previous value.
        /// </summary>
        public void ShowWithParams(Dictionary<string, object> paramDict)
        {
            if (paramDict.ContainsKey("currentCategory"))
            {
                _currentCategoryName = paramDict["currentCategory"] as string;
            }

            if (paramDict.ContainsKey("MarkItem"))
            {
                _markedItem = paramDict["MarkItem"] as string;
            }

            if (paramDict.ContainsKey("LockUnmarked"))
            {
                _lockUnmarkedItems = true;
            }

            if (paramDict.ContainsKey("MarkCategory"))
            {
                _markedCategory = paramDict["MarkCategory"] as string;
            }

            // Items are refreshed and the category switched before showing, and Show(false) keeps
            // the mark and lock just set.
            UpdateItems();
            SwitchState(_currentCategoryName, false);

            if (!IsShow)
            {
                Show(false);
            }
        }

        private void CurrentConstructionCompleted(CoreParams cp, IModelParams modelParams)
        {
            SetAmountAllowBuildings();
        }

        /// <summary>
        /// Badge numbers come from GetAmountAllowBuildings for each of the two categories.
        /// </summary>
        private void SetAmountAllowBuildings()
        {
            int economyAmount = GetAmountAllowBuildings("economics");
            int defAmount = GetAmountAllowBuildings("defence");

            DefenceButtonView.SetBadgeAmount(defAmount);
            EconomyButtonView.SetBadgeAmount(economyAmount);
        }

        /// <summary>
        /// Gives each shop building a sorting order from its requirements and groups its template
        /// under the view's category. It then insertion-sorts each group ascending by GetOrder.
        /// </summary>
        private void SortedBuildings(StateManager stateManager, ref Dictionary<string, List<BuildingTemplate>> buildingCategories)
        {
            BuildingsView buildingViewList = stateManager.Views.BuilderMapsView["0"].BuildingsView;
            foreach (KeyValuePair<string, BuildingView> building in buildingViewList)
            {
                if (!building.Value.ForShop)
                {
                    continue;
                }
                BuildingTemplate template = _buildingTemplates[building.Key];

                // A building that is not yet available is ranked by the first requirement kind
                // that matches. The kinds are checked in a fixed order:
                // limited-resource-not-maximum 1200, battle 1100, select 1000.
                if (!template.Requirement.Check() || !template.Levels["0"].Requirement.Check())
                {
                    bool haveSpecialRequir = false;

                    // The requirement's string view is built through the factory only so the types
                    // of its parts can be inspected.
                    RequirementStringView allRequirement =
                            (RequirementStringView)FactoryManager.Instance.Build<StateManager, IRequirement>(
                                    typeof(RequirementStringView),
                                    template.Requirement.Id(),
                                    this.StateManager,
                                    template.Requirement);

                    foreach (RequirementStringView reqString in allRequirement.RequirementStrings)
                    {
                        if (reqString is LimitedResourceNotMaximumRequirementStringView)
                        {
                            building.Value.ChangeSortingOrder(1200);
                            haveSpecialRequir = true;
                            break;
                        }
                    }
                    if (!haveSpecialRequir)
                    {
                        foreach (RequirementStringView reqString in allRequirement.RequirementStrings)
                        {
                            if (reqString is BattleRequirementStringView)
                            {
                                building.Value.ChangeSortingOrder(1100);
                                haveSpecialRequir = true;
                                break;
                            }
                        }
                    }

                    if (!haveSpecialRequir)
                    {
                        foreach (RequirementStringView reqString in allRequirement.RequirementStrings)
                        {
                            if (reqString is SelectRequirementStringView)
                            {
                                building.Value.ChangeSortingOrder(1000);
                                haveSpecialRequir = true;
                                break;
                            }
                        }
                    }

                    // When no special string matched, a failing limited resource requirement gives
                    // 900; otherwise the order is left unchanged.
                    if (!haveSpecialRequir)
                    {
                        var requir = template.Requirement.GetRequirement<LimitedResourceRequirement>() as LimitedResourceRequirement;
                        if (requir != null && !requir.Check())
                        {
                            building.Value.ChangeSortingOrder(900);
                        }
                    }

                }
                else
                {
                    // An available building gets 0 when its level-0 price can be paid and 800 when
                    // it cannot.
                    building.Value.ChangeSortingOrder(template.Levels["0"].Price.Check() ? 0 : 800);
                }

                string category = building.Value.Category;
                if (!buildingCategories.ContainsKey(category))
                {
                    buildingCategories.Add(category, new List<BuildingTemplate>());
                }
                // Templates are appended in the enumeration order of the views; the sort below
                // reorders them.
                buildingCategories[category].Add(this._buildingTemplates[building.Value.Id]);
            }

            // Insertion sort ascending by GetOrder. The strict > keeps buildings with equal order
            // in their original order, and orders [0, 1200, 800] become [0, 800, 1200] as the 800
            // entry shifts past 1200.
            foreach (KeyValuePair<string, List<BuildingTemplate>> buildingCategoriy in buildingCategories)
            {
                if (buildingCategories[buildingCategoriy.Key].Count > 1)
                {
                    for (int buildingCount = 1; buildingCount < buildingCategoriy.Value.Count; buildingCount++)
                    {
                        BuildingTemplate key = buildingCategoriy.Value[buildingCount];
                        int index = buildingCount - 1;
                        BuildingView value = stateManager.Views.BuilderMapsView["0"].BuildingsView[key.Id];

                        while (index >= 0 && stateManager.Views.BuilderMapsView["0"].BuildingsView[buildingCategoriy.Value[index].Id].GetOrder() > value.GetOrder())
                        {
                            buildingCategoriy.Value[index + 1] = buildingCategoriy.Value[index];
                            index--;
                        }

                        buildingCategoriy.Value[index + 1] = key;
                    }
                }
            }
        }

        /// <summary>
        /// Creates one UIGrid under ScrollPlace for each known category, then one item view for
        /// each shop building in it, in the sorted order.
        /// </summary>
        private void InstantiateBuildings(StateManager stateManager, Dictionary<string, List<BuildingTemplate>> buildingCategories)
        {
            foreach (KeyValuePair<string, List<BuildingTemplate>> item in buildingCategories)
            {
                string category = item.Key;

                if (!_categoriesList.Contains(category))
                {
                    continue;
                }

                GameObject go = NGUITools.AddChild(ScrollPlace);
                go.name = "Grid " + category;
                var grid = go.AddComponent<UIGrid>();
                // Sorting None keeps the child order that SortedBuildings produced, and inactive
                // children are left out of the layout.
                grid.sorting = UIGrid.Sorting.None;
                grid.hideInactive = true;
                // Desktop uses fixed square cells; on mobile, SetCameraStartPosition sets cell
                // sizes later.
                if (!ScreenInfo.IsMobile)
                {
                    grid.cellWidth = 380;
                    grid.cellHeight = 380;
                    grid.arrangement = UIGrid.Arrangement.Vertical;

                }
                this._categoryViews.Add(category, grid);
                int count = 0;

                foreach (BuildingTemplate buildingTemplate in item.Value)
                {
                    if (!stateManager.Views.BuilderMapsView["0"].BuildingsView[buildingTemplate.Id].ForShop)
                    {
                        continue;
                    }
                    GameObject prefab = NGUITools.AddChild(this._categoryViews[category].gameObject, this.ShopItemViewPrefab);
                    prefab.name = "ShopItem_" + category + "_" + count;
                    UiShopItemSelector view = prefab.GetComponent<UiShopItemSelector>();
                    // A marked building also marks its category, so SwitchState shows the arrow on
                    // that category's button.
                    if (buildingTemplate.Id == this._markedItem)
                    {
                        _markedCategory = category;
                    }
                    view.Init(this.StateManager, buildingTemplate, this._uiBuilderView, this.ViewPortDragCamera, string.Empty);
                    // The first flag highlights the marked building; the second locks every other
                    // building, but only when _lockUnmarkedItems is set.
                    view.UpdateView(buildingTemplate.Id == this._markedItem, _lockUnmarkedItems && buildingTemplate.Id != this._markedItem);

                    _shopItemsList.Add(view);

                    if (!_categoryItemsViews.ContainsKey(category))
                    {
                        _categoryItemsViews[category] = new List<UiShopItemSelector>();
                    }
                    _categoryItemsViews[category].Add(view);
                    count++;

                    this._categoryViews[category].Reposition();
                }
            }
        }

        /// <summary>
        /// Reapplies highlight and lock to every item after _markedItem or _lockUnmarkedItems has
        /// changed.
        /// </summary>
        private void UpdateItems()
        {
            foreach (UiShopItemSelector view in this._shopItemsList)
            {
                view.UpdateView(view.GetBuildingTemplate().Id == _markedItem, _lockUnmarkedItems && view.GetBuildingTemplate().Id != _markedItem);
            }
        }

        /// <summary>
        /// Lets every item switch its layout, then resets the desktop scroll view or, on mobile,
        /// realigns the viewport camera for the current category.
        /// </summary>
        public void UpdateItemsScroll()
        {
            foreach (List<UiShopItemSelector> category in this._categoryItemsViews.Values)
            {
                foreach (UiShopItemSelector item in category)
                {
                    item.ChangeView();
                }
            }

            if (!ScreenInfo.IsMobile)
            {
                this.ScrollPlace.GetComponent<UIScrollView>().ResetPosition();
            }
            else
            {
                this.SetCameraStartPosition(_currentCategoryName);
            }
        }

        private void OnBoughtBuilding(CoreParams cp, IModelParams param)
        {
            this.Hide();
        }

        /// <summary>
        /// With cleanMarkedItems true the highlight and lock are cleared, so a plain Show opens an
        /// unmarked shop; ShowWithParams passes false to keep them.
        /// </summary>
        public void Show(bool cleanMarkedItems = true)
        {
            IsShow = true;
            if (cleanMarkedItems)
            {
                _markedItem = string.Empty;
                _lockUnmarkedItems = false;
            }

            // Stopping earlier coroutines keeps an older show or delayed layout from running
            // alongside this one.
            StopAllCoroutines();
            StartCoroutine(PlayShow());
            ShopTitleLabel.text = Localization.Get("ui-category_" + _currentCategoryName, string.Empty);
        }

        /// <summary>
        /// Spreads the show over several frames. It moves the window on screen and refreshes items,
        /// then plays the animation, then selects the category and lays out.
        /// </summary>
        private IEnumerator PlayShow()
        {
            yield return new WaitForEndOfFrame();
            this.transform.localPosition = Vector3.zero;
            CloseCollider.enabled = true;
            this.UpdateItems();
            yield return new WaitForEndOfFrame();
            _animation.Play(ShowAnimation);
            yield return new WaitForEndOfFrame();
            SwitchState(_currentCategoryName, false);
            UpdateItemsScroll();
            yield return new WaitForEndOfFrame();
            if (ScreenInfo.IsMobile)
            {
                // On mobile the game camera is switched off once the shop is shown; Hide switches
                // it back on.
                StateManager.Display.GameCamera.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing when the shop is already hidden; otherwise it stops pending show steps,
        /// restores the game camera on mobile and plays the hide animation.
        /// </summary>
        public void Hide()
        {
            if (!IsShow)
            {
                return;
            }

            StopAllCoroutines();

            IsShow = false;
            if (ScreenInfo.IsMobile)
            {
                StateManager.Display.GameCamera.gameObject.SetActive(true);
            }
            OnHide();
            if (_animation != null)
            {
                _animation.Play(HideAnimation);
            }
        }

        private void OnHide()
        {
            CloseCollider.enabled = false;
        }

        /// <summary>
        /// Activates the grid and button of the matching category and deactivates all the others.
        /// An id with no grid hides every grid and leaves _currentCategoryName unchanged.
        /// </summary>
        public void SwitchState(string category, bool fromOutside = true)
        {
            foreach (KeyValuePair<string, UIGrid> cv in this._categoryViews)
            {
                if (cv.Key == category)
                {
                    _currentCategoryName = category;
                    cv.Value.gameObject.SetActive(true);
                    UiShopCategoryButtonView btn = _categoryButton[category];
                    btn.SetActiveIcon(true);
                    this.ShopTitleLabel.text = Localization.Get("ui-category_" + category, string.Empty);
                    btn.ArrowSetActive(false);
                    /*Direct call from game. Selected category is available*/
                    if (this.StateManager.TutorialDirector.IsEnabled && fromOutside)
                    {

                        // Only button clicks, where fromOutside is true, advance the tutorial
                        // condition for the chosen category; internal calls pass false.
                        this.StateManager.TutorialDirector.SkipCondition("shop_cat_selected_" + category);
                    }
                    foreach (UiShopItemSelector item in this._categoryItemsViews[category])
                    {
                        item.RefreshArrow();
                    }
                    if (!ScreenInfo.IsMobile)
                    {
                        this.ScrollPlace.GetComponent<UIScrollView>().ResetPosition();
                    }
                }
                else
                {
                    cv.Value.gameObject.SetActive(false);
                    UiShopCategoryButtonView btn = _categoryButton[cv.Key];
                    btn.SetActiveIcon(false);
                    // An inactive button shows its arrow only when its category is the marked one.
                    btn.ArrowSetActive(_markedCategory != null && _markedCategory == cv.Key);

                    foreach (UiShopItemSelector item in this._categoryItemsViews[cv.Key])
                    {
                        item.RefreshArrow();
                    }
                }
            }
        }

        /// <summary>
        /// Sums the remaining select-requirement slots of the category's shop buildings that pass
        /// both their template and level-0 requirements. Each adds Limit() minus the amount of the
        /// limited resource its path points to, so a limit of 5 with 3 used adds 2. Buildings
        /// without a select requirement add nothing.
        /// </summary>
        private int GetAmountAllowBuildings(string category)
        {
            BuildingsView buildingsView = this.StateManager.Views.BuilderMapsView["0"].BuildingsView;
            BuildingTemplates buildingTemplates = _builderMap.Buildings;
            int maxcount = 0;
            foreach (KeyValuePair<string, BuildingView> buildingView in buildingsView)
            {
                if (buildingView.Value.Category != category
                    || !buildingTemplates[buildingView.Key].Levels["0"].Requirement.Check()
                    || !buildingTemplates[buildingView.Key].Requirement.Check()
                    || !buildingView.Value.ForShop)
                {
                    continue;
                }

                var selectRequirement = buildingTemplates[buildingView.Key].Requirement.GetRequirement<SelectRequirement>() as SelectRequirement;
                if (selectRequirement != null)
                {
                    LimitedResource max = selectRequirement.Path.PathResult.GetResult<LimitedResource>();
                    maxcount += selectRequirement.Limit() - max.Amount;
                }
            }

            return maxcount;
        }

        /// <summary>
        /// Both category buttons call this with their id, and the switch counts as coming from
        /// outside for the tutorial.
        /// </summary>
        public void OnBtnClicked(string categoryId)
        {
            this.SwitchState(categoryId);
            this.UpdateItemsScroll();
        }

        public void OnCloseClicked()
        {
            CloseShop();
        }

        public void OnClosePressed(GameObject go)
        {
            CloseShop();
        }

        public void DestroyWindow()
        {
        }

        #region Shop

        public enum ShopViewState
        {
            Economy,
            Defence,
            Decor
        }

        #endregion

        /// <summary>
        /// Detaches what Init attached, reports the last category through OnChangeCategory and
        /// drops the item lists.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            // Resources were attached only on mobile, so they are detached only there.
            if (ScreenInfo.IsMobile)
            {
                _foodResource.Event.Detach(_foodResource.LimitedResourceEvent.changed, OnResourceChanged);
                _defenceResource.Event.Detach(_defenceResource.LimitedResourceEvent.changed, OnResourceChanged);
                _crystalsResource.Event.Detach(_crystalsResource.ResourceEvent.changed, OnResourceChanged);
            }

            if (ScreenInfo.OnOrientationChange != null)
            {
                ScreenInfo.OnOrientationChange -= OnResolutionChange;
            }

            if (OnChangeCategory != null)
            {
                OnChangeCategory(_currentCategoryName);
            }

            if (this._builderMap != null)
            {
                _builderMap.Event.Detach(_buildingTemplates.BuildingTemplateEvent.bought, OnBoughtBuilding);
                _builderMap.Event.Detach(_builderMap.BuilderMapEvent.CurrentConstructionEvent.Complete, CurrentConstructionCompleted);
                _builderMap.Event.Detach(_builderMap.BuilderMapEvent.BuildingTemplateEvent.bought, CurrentConstructionCompleted);
            }

            if (EconomyButtonView != null)
            {
                EconomyButtonView.OnClickAction -= this.OnBtnClicked;
            }

            if (DefenceButtonView != null)
            {
                DefenceButtonView.OnClickAction -= this.OnBtnClicked;
            }

            if (_categoryItemsViews != null)
            {
                _categoryItemsViews.Clear();
            }

            _categoryItemsViews = null;
        }


        private BuildingTemplates _buildingTemplates;
        private Animation _animation;
        private UiBuilderView _uiBuilderView;
        private string _currentCategoryName;
        private BuilderMap _builderMap;
        private UiBuildButton _buildButton;

        /// <summary>
        /// While the tutorial is enabled, closing the shop this way does nothing.
        /// </summary>
        public void CloseShop()
        {
            if (StateManager.TutorialDirector.IsEnabled)
            {
                return;
            }

            Hide();
        }
    }
}
