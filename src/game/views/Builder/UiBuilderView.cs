/*
 * Builds and runs the on-screen city builder board as a Unity component. Init stores the
 * parameters and starts a coroutine. That coroutine spawns the totems ship, starts the background
 * load, creates one cell view per map cell and places a view for every placed building. It then
 * subscribes to map events and waits for the city manager before raising OnFinishInited. The
 * Buildings dictionary links model buildings to their views and is handed to every view, so it
 * must only be changed through this class's placement, clearing and purchase paths. UpdateRoad
 * rebuilds road cells from a distance map grown outward from main-road buildings, and it runs
 * after each placement change. Inventory mode edits views only, until ApplyInventoryChanges writes
 * them to the map or RevertInventoryChanges rebuilds them from it.
 */
namespace Assets.game.views.Builder
{
    #region using directives
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using assets.framework.core.events;
    using framework.models.buildings;
    using framework.models.map;
    using framework.models.presents;
    using Assets.game;
    using Assets.game.match3.model;
    using Assets.game.modelsView.map;
    using Assets.game.views.Balloon;
    using Assets.game.views.Builder.Buildings;
    using Assets.game.views.Field;
    using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
    using Assets.game.views.Map;
    using Assets.game.views.Widgets;
    using Assets.NavCitizens.CityManager;
    using fastJSON;
    using game.logger;
    using game.modelsView.backgrounds;
    using game.modelsView.buildings;
    using game.modelsView.buildings.levels;
    using game.stateManager;
    using UnityEngine;
    using AssetLib;
    using Assets.game.views.Inventory;
    #endregion
    /// <summary>
    /// Almost every member reads BuilderMap, _stateManager or Cells, so Init must run first; the
    /// board is only fully usable after OnFinishInited fires.
    /// </summary>
    public class UiBuilderView : MonoBehaviour
    {
        public GameObject Root;
        public GameObject HpHUDPanel;
        public UITexture TextureForBackground;
        /// <summary>
        /// Invoked once, at the end of InitializeResources, after the city manager has reported
        /// that it is initialized; DoDestroy clears it.
        /// </summary>
        public Action OnFinishInited;
        public Transform CitizensPlace;
        public GameObject JobPlaces;
        public UIGrid Grid;
        public GameObject BuilderCellPrefab;
        public GameObject DragObjectPlace;
        public GameObject BackgroundPlacer;
        public GameObject TotemsShipPlace;
        public GameObject BalloonPlacer;
        public GameObject PresentsPlace;
        public GameObject SectorsLockersPlace;
        public BoxCollider ColliderField;
        public GameObject CityManagerPrefab;
        public GameObject SectorLockerPrefab;
        /// <summary>
        /// Raised by RefreshGarbage when no garbage objects exist or when every remaining one is
        /// activated; DoDestroy clears it.
        /// </summary>
        public Action GarbageCleaned;
        public GameObject PresentBoxs;
        /// <summary>
        /// Income count above this gives a large present box. For example, with Large 10 and Medium
        /// 5, a count of 12 is large and a count of 7 is medium.
        /// </summary>
        public int LargeAmountBoxs;
        /// <summary>
        /// Income count above this, up to and including LargeAmountBoxs, gives a medium box; any
        /// lower count above zero gives a small one.
        /// </summary>
        public int MediumAmountBoxs;

        /// <summary>
        /// Holds only buildings that have a view on the board. Inventory-stored buildings (no
        /// cells) are absent until placed. The same instance is passed to every building view's
        /// Init, so views see additions and removals made here.
        /// </summary>
        public Dictionary<Building, UiBuildingView> Buildings { get; private set; }

        /// <summary>
        /// Holds the drag preview created for a template that is not bought yet, one per template.
        /// OnBuildingBought takes the preview out of here and moves it into Buildings.
        /// </summary>
        public Dictionary<BuildingTemplate, UiBuildingView> BuyBuildingsTemplate = new Dictionary<BuildingTemplate, UiBuildingView>();

        public BuilderMap BuilderMap { get; private set; }

        public BuilderMapView BuilderMapView { get; private set; }

        /// <summary>
        /// The position in this list equals the map cell index, because InitializeResources adds
        /// cells in index order; code such as Cells[building.Cells[0]] depends on that.
        /// </summary>
        public List<UiBuilderCellView> Cells = new List<UiBuilderCellView>();

        public Dictionary<string, GameObject> ResourceViews { get; private set; }

        public Dictionary<string, ZoneHighlighterController> BuildingHighlighters = new Dictionary<string, ZoneHighlighterController>();

        Dictionary<string, object> _parameters;

        StateManager _stateManager;

        /// <summary>
        /// The most recent drag preview from CreateBuildingTemplateObject;
        /// OnBuildingUpgradeCompleted reads it to chain another placement of the same template.
        /// </summary>
        UiBuildingView _currentBuildingTemplateView;

        public bool InventoryMode { get; private set; }

        public bool PaintCellsMode { get; private set; }

        public bool BuildingsClickLocked { get; private set; }

        /// <summary>
        /// Null when no tutorial highlight is active. Update drops cells that lost their highlight
        /// and sets this back to null once it is empty.
        /// </summary>
        public List<int> HighlightedCells { get; private set; }

        public TotemShipController TotemShip { get; private set; }

        public CityManager CityManager { get; private set; }

        public bool IsFriend { get; private set; }

        private FriendTotemsShip _friendTotemShip;

        /// <summary>
        /// Countdown in seconds to the next friend ship; it starts at zero, so the first Update
        /// already tries to spawn one.
        /// </summary>
        private float _timeToSpawnFriendTotemShip;

        List<UiGarbageView> _garbageObjects = new List<UiGarbageView>();

        GameObject _currentPresentBox;

        /// <summary>
        /// Created only for the player's own city, with 5 seconds and ApplyNewBuildingsPlaces as
        /// its callback; DoDestroy disposes it.
        /// </summary>
        private Timer _updateBuildingsTimer;

        /// <summary>
        /// Set by other code when views have been moved; ApplyNewBuildingsPlaces commits the moves
        /// and resets it.
        /// </summary>
        public bool BuildingsPositionChanged { get; set; }

        public BackgroundController BackgroundController { get; private set; }

        /// <summary>
        /// Per-cell road distances: -5 means not reached, -1 marks cells of main-road buildings,
        /// and 0 or more is the wave number at which SetColorPath reached the cell.
        /// </summary>
        Dictionary<int, int> _mapPath;

        /// <summary>
        /// Wave counter for SetColorPath; UpdateRoad resets it to 0 before growing the distance
        /// map.
        /// </summary>
        int maxPath;

        bool _isCompletedInitResorce;
        /// <summary>
        /// Background view data for "city"; SetCameraSize reads its camera sizes, so it must be set
        /// before OnChangeOrientation runs on mobile.
        /// </summary>
        BackgroundView _viewBG;

        /// <summary>
        /// The main setup sequence started by Init. Its order matters: cells before buildings,
        /// buildings before event handlers, and the city manager before OnFinishInited.
        /// </summary>
        System.Collections.IEnumerator InitializeResources()
        {
            GameObject totemsShipGo = null;
            // A "totemsShipPrefab" parameter overrides the default ship prefab name.
            if (_parameters.ContainsKey("totemsShipPrefab"))
            {
                totemsShipGo = _stateManager.Display.AddChild(TotemsShipPlace, _parameters["totemsShipPrefab"] as string);
            }
            else
            {
                totemsShipGo = _stateManager.Display.AddChild(TotemsShipPlace, "totems_ship");
            }
            TotemShip = totemsShipGo.GetComponent<TotemShipController>();
            TotemShip.Init(_stateManager);

            var backgroundName = "city";
            _viewBG = _stateManager.Views.BackgroundsView[backgroundName];
            _isCompletedInitResorce = false;
            // The background loads through a callback. The coroutine does not wait for it, so
            // BackgroundController can still be null while the later steps run.
            _stateManager.Display.LoadPrefab(
                _viewBG.Background,
                true,
                (obj) =>
                {
                    var cup = obj as GameObject;
                    var bgo = NGUITools.AddChild(BackgroundPlacer.gameObject, cup);
                    BackgroundController = bgo.GetComponent<BackgroundController>();

                    _isCompletedInitResorce = true;
                }
            );

            // create grid
            var cellIndex = 0;
            // Creates one cell view per model cell. Each is named after the prefab plus a
            // two-digit index; for example, index 5 of prefab "cell" becomes "cell_05".
            while (cellIndex < BuilderMap.Cells.Count())
            {
                var cellView = NGUITools.AddChild(Grid.gameObject, BuilderCellPrefab).GetComponent<UiBuilderCellView>();
                cellView.name = BuilderCellPrefab.name + String.Format("_{0:D2}", cellIndex);
                cellView.Init(_stateManager, cellIndex, BuilderMap, this);
                Cells.Add(cellView);
                cellIndex++;
            }

            // The grid is laid out, and the coroutine waits a frame, before building views are
            // parented into the cells.
            Grid.Reposition();
            yield return new WaitForEndOfFrame();

            // PlaceBuildings does all its work before its single yield break, so this finishes
            // with every placed building holding a view.
            yield return StartCoroutine(PlaceBuildings());

            // Handlers are attached only once the initial views exist, because they read Buildings
            // and BuyBuildingsTemplate; DoDestroy detaches the same three.
            BuilderMap.Event.Attach(BuilderMap.Buildings.BuildingTemplateEvent.bought, OnBuildingBought, "*UiBuilderView -> Init");
            BuilderMap.Event.Attach(BuilderMap.BuilderMapEvent.BuildingTemplateEvent.Building.placed, OnBuildingPlaced, "*UiBuilderView -> Init");
            BuilderMap.Buildings.Event.Attach(BuilderMap.Buildings.BuildingTemplateEvent.Building.upgrade_completed, OnBuildingUpgradeCompleted, "*UiBuilderView -> Init");

            // enable colliders
            ColliderField.enabled = true;

            // create city manager
            GameObject cityManGo = Instantiate(CityManagerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            if (cityManGo != null)
            {
                CityManager = cityManGo.GetComponent<CityManager>();
            }

            // The flag is captured by the lambda below and polled further down.
            bool initedCityManager = false;

            // Subscribed before Init, so a city manager that finishes inside Init is still seen;
            // subscribing afterwards would leave the wait loop spinning.
            CityManager.OnFinishInited += () =>
                {
                    initedCityManager = true;
                };

            CityManager.Init(_stateManager, new Dictionary<string, object>() { { "UiBuilderView", this } });

            // A friend's city gets no balloon and no timed commit of moved buildings.
            if (!IsFriend)
            {
                InitializeBalloon();

                _updateBuildingsTimer = Timer.Create(5.0f, ApplyNewBuildingsPlaces, false);
            }
            
            // Polls once per frame until the city manager reports that it is initialized.
            while (!initedCityManager)
            {
                yield return new WaitForEndOfFrame();
            }

            // The "BuildFence" tutorial mark moves the listed buildings to fixed cells and
            // rebuilds their views.
            if (_parameters.ContainsKey("TutorialMark") && _parameters["TutorialMark"] as string == "BuildFence")
            {
                BuildFenceTutorial();
            }

            // Building clicks stay locked while the tutorial director is enabled.
            if (_stateManager.TutorialDirector.IsEnabled)
            {
                LockClickOnBuildings(true);
            }

            yield return new WaitForEndOfFrame();

            if (OnFinishInited != null)
            {
                OnFinishInited();
            }

        }

        /// <summary>
        /// The balloon is created only if balloon "0" meets its requirement; otherwise nothing is
        /// spawned.
        /// </summary>
        void InitializeBalloon()
        {
            if (_stateManager.Player.Balloons["0"].Requirement.Check())
            {
                var ballonGo = _stateManager.Display.AddChild(BalloonPlacer, "balloon_level_0");
                var ballon = ballonGo.GetComponent<UiBalloonBuilding>();
                ballon.Init(_stateManager);
            }
        }

        /// <summary>
        /// Rebuilds road flags on the first 72 cells, so Cells must hold at least 72 entries. Cells
        /// of main-road buildings seed a wave-by-wave distance map. From the first cell of each
        /// other-in-road building, a path follows falling distances back to a main-road cell, and
        /// every cell on that path becomes road.
        /// </summary>
        public void UpdateRoad()
        {
            _mapPath = new Dictionary<int, int>();

            // Resets every cell to "not reached" and clears the flags, because each call rebuilds
            // them from scratch.
            for (int i = 0; i < 72; i++)
            {
                _mapPath[i] = -5;
                Cells[i].IsRoad = false;
                Cells[i].IsBuilding = false;
                Cells[i].IsBuildingEmptyBackground=false;
                Cells[i].NearRoad.Clear();
            }

            Dictionary<int, int> mapbuilding = new Dictionary<int, int>();

            for (int i = 0; i < 72; i++)
            {
                mapbuilding[i] = 0;
            }
            List<int> newCells = new List<int>();
            List<int> newCellsOther = new List<int>();

            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                var buildingTemplateView = BuilderMapView.BuildingsView[buildingTemplate.Value.Id];
                var template = buildingTemplate.Value;

                // Only placed buildings (those with cells) take part; inventory buildings are
                // skipped.
                foreach (var buildingKeyValue in template.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;

                    if (building.Cells.Count > 0)
                    {
                        for (int i = 0; i < building.Cells.Count; i++)
                        {
                            var bcell = building.Cells[i];

                            // RoadExcludeCells holds positions within the building's own cell
                            // list, not map indices; for example, 0 means the building's first
                            // cell.
                            if (buildingTemplateView.RoadExcludeCells != null)
                                if (buildingTemplateView.RoadExcludeCells.Contains(i))
                                {
                                    Cells[bcell].IsBuildingEmptyBackground = true;
                                }
                            

                            Cells[bcell].IsBuilding = true;

                            // Main-road building cells become distance -1 and form the first
                            // frontier. For other-in-road buildings, only the first cell (i == 0)
                            // starts a path.
                            if (buildingTemplateView.MainInRoad)
                            {
                                mapbuilding[bcell] = 1;
                                _mapPath[bcell] = -1;
                                newCells.Add(bcell);
                            }
                            else if (buildingTemplateView.OtherInRoad)
                            {
                                mapbuilding[bcell] = 2;
                                if (i == 0)
                                    newCellsOther.Add(bcell);
                            }
                        }
                    }
                }
            }

            // Grows the distance map one wave per call until a wave reaches no new cell.
            maxPath = 0;
            while (newCells.Count > 0)
            {
                newCells = SetColorPath(newCells);
            }

            var paths = new List<List<int>>();
            // A start cell that no wave reached keeps -5, so its path is just that one cell.
            foreach (var item in newCellsOther)
            {
                var path = FindPath(item);
                paths.Add(path);

                for (int i = 0; i < path.Count; i++)
                {
                    var p_index = path[i];
                    var nextP = Cells[p_index];
                    nextP.IsRoad = true;
                    // add near
                    if (i + 1 < path.Count)
                    {
                        nextP.NearRoad.Add(path[i + 1]);
                    }
                    if (i - 1 >= 0)
                    {
                        nextP.NearRoad.Add(path[i - 1]);
                    }
                }
            }

            // Lets each cell refresh itself from the IsRoad and NearRoad values set above.
            for (int i = 0; i < 72; i++)
            {
                Cells[i].UpdateRoad();
            }
        }

        /// <summary>
        /// Walks from idCell to a neighbour whose distance is one lower, until it reaches a
        /// main-road cell (-1). For example, a start at distance 2 yields cells at 2, 1, 0 and then
        /// -1. At -1 no neighbour holds -2, so the loop stops.
        /// </summary>
        List<int> FindPath(int idCell)
        {
            var len = _mapPath[idCell];
            List<int> path = new List<int>();
            path.Add(idCell);
            var inside = true;
            // The loop also stops when no neighbour has the next lower distance. A start cell at
            // -5 fails the first test, so nothing is added.
            while (len >= -1 && inside != false)
            {
                inside = false;

                var cell = Cells[idCell];

                var nextsCells = new Dictionary<LinkDirection, int>();
                // GetCell returns -1 for a neighbour outside the grid; such entries are skipped
                // below.
                nextsCells[LinkDirection.Left] = cell.GetCell(cell.Col - 1, cell.Row);
                nextsCells[LinkDirection.Right] = cell.GetCell(cell.Col + 1, cell.Row);
                nextsCells[LinkDirection.Up] = cell.GetCell(cell.Col, cell.Row + 1);
                nextsCells[LinkDirection.Down] = cell.GetCell(cell.Col, cell.Row - 1);

                foreach (var item in nextsCells)
                {
                    if (item.Value != -1)
                    {

                        // The first matching neighbour in the order Left, Right, Up, Down is
                        // taken, so ties between paths resolve in that order.
                        if (_mapPath[item.Value] == len - 1)
                        {
                            len--;
                            idCell = item.Value;
                            path.Add(item.Value);
                            inside = true;
                            break;
                        }
                    }

                }
            }
            return path;
        }

        /// <summary>
        /// Advances the distance map by one wave. Each still-unreached neighbour of a frontier cell
        /// gets the current maxPath value and joins the next frontier, which is returned. maxPath
        /// then goes up by one.
        /// </summary>
        List<int> SetColorPath(List<int> newCells)
        {

            List<int> result = new List<int>();
            foreach (var item in newCells)
            {
                var cell = Cells[item];
                var nextsCells = new Dictionary<LinkDirection, int>();

                // In the first wave (maxPath 0), cells spread only to the left and right of
                // main-road cells; from the second wave on they also spread up and down.
                if (maxPath > 0)
                {
                    nextsCells[LinkDirection.Up] = cell.GetCell(cell.Col, cell.Row + 1);
                    nextsCells[LinkDirection.Down] = cell.GetCell(cell.Col, cell.Row - 1);
                }

                nextsCells[LinkDirection.Left] = cell.GetCell(cell.Col - 1, cell.Row);
                nextsCells[LinkDirection.Right] = cell.GetCell(cell.Col + 1, cell.Row);

                foreach (var cell_new in nextsCells)
                {
                    if (cell_new.Value != -1)
                    {
                        // Only cells still at -5 are taken, so each cell keeps the first wave that
                        // reached it and the loop in UpdateRoad ends.
                        if (_mapPath[cell_new.Value] == -5)
                        {
                            _mapPath[cell_new.Value] = maxPath;
                            result.Add(cell_new.Value);
                        }
                    }

                }

            }
            maxPath++;
            return result;
        }

        /// <summary>
        /// Requires the keys "BuilderMap", "BuilderMapView", "ResourceViews" and "IsFriend";
        /// "IsFriend" is unboxed, so it must be present and be a bool. Setup continues over later
        /// frames in InitializeResources.
        /// </summary>
        public void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            _stateManager = stateManager;
            _parameters = parameters;

            // args
            BuilderMap = _parameters["BuilderMap"] as BuilderMap;
            BuilderMapView = _parameters["BuilderMapView"] as BuilderMapView;
            ResourceViews = _parameters["ResourceViews"] as Dictionary<string, GameObject>;
            IsFriend = (bool)_parameters["IsFriend"];

            Buildings = new Dictionary<Building, UiBuildingView>();

            StartCoroutine(InitializeResources());
        }

        /// <summary>
        /// Returns the CellIndex of each cell whose Active flag is set, in grid order.
        /// </summary>
        public List<int> GetActiveCells()
        {
            List<int> activeCells = new List<int>();
            foreach (UiBuilderCellView cellView in Cells)
            {
                if (cellView.Active)
                {
                    activeCells.Add(cellView.CellIndex);
                }
            }

            return activeCells;
        }

        #region Create objects

        /// <summary>
        /// Same view creation as PlaceBuildings, but run synchronously for RevertInventoryChanges
        /// after ClearMap. Fence sprites are recomputed only after every view exists.
        /// </summary>
        public void PlaceBuildingsAfterInventory()
        {
            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                var buildingTemplateView = BuilderMapView.BuildingsView[buildingTemplate.Value.Id];
                var template = buildingTemplate.Value;

                foreach (var buildingKeyValue in template.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;

                    if (building.Cells.Count > 0)
                    {
                        // The prefab is chosen from the building's current level view.
                        var currentLevelView = buildingTemplateView.LevelsView[building.Level.Id];
                        var contentView = _stateManager.Views.ContentsView[currentLevelView.Content];

                        var targetCell = Cells[building.Cells[0]];
                        // The returned object is used directly as the prefab and the callback is
                        // empty, so this relies on LoadAsset returning the asset from the call
                        // itself.
                        var go = AssetManager.LoadAsset(
                            contentView.Prefab,
                            contentView.Path,
                            contentView.Extension,
                            contentView.Source,
                            typeof(GameObject),
                            (obj) =>
                                {

                                }
                            );
                        var viewPrefab = go as GameObject;
                        // The view is parented to the BuildingPlace of the building's first cell.
                        var viewGo = NGUITools.AddChild(targetCell.BuildingPlace, viewPrefab);
                        var view = viewGo.GetComponent<UiBuildingView>();

                        Buildings[building] = view;
                        view.SetFriend(IsFriend);

                        view.Init(_stateManager, new Dictionary<string, object> {

                            { "buildingTemplate", buildingTemplate.Value },
                            { "building", building },
                            { "buildingView", buildingTemplateView },
                            { "dragObjectPlace", DragObjectPlace },
                            { "cells", Cells },
                            { "resourceViews", ResourceViews },
                            {"buildings", Buildings },
                            {"uiBuilderView",this} });

                        // Buildings under construction or almost completed get their construction
                        // object at once.
                        if (building.CheckIsUnderConstruction() || building.CheckAlmostCompleted())
                        {
                            view.CreateConstructionObjectInstant(false);
                        }
                    }
                }
            }

            // After all views exist, fences recompute their composite sprites.
            foreach (var cell in Buildings.Values)
            {
                var fence = cell as UiFenceBuildingView;
                if (fence != null)
                {
                    fence.RecalculateCompositeSprite();
                }
            }

            UpdateRoad();
        }

        /// <summary>
        /// Creates a view for every placed building and then rebuilds roads. Callers reach it
        /// through StartCoroutine; because it does not yield before finishing, it completes within
        /// that call. Buildings with no cells get no view.
        /// </summary>
        public System.Collections.IEnumerator PlaceBuildings()
        {
            var countInstance = 0;
            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                var buildingTemplateView = BuilderMapView.BuildingsView[buildingTemplate.Value.Id];
                var template = buildingTemplate.Value;

                foreach (var buildingKeyValue in template.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;

                    if (building.Cells.Count > 0)
                    {
                        var currentLevelView = buildingTemplateView.LevelsView[building.Level.Id];
                        var contentView = _stateManager.Views.ContentsView[currentLevelView.Content];

                        var targetCell = Cells[building.Cells[0]];
                        var go = AssetManager.LoadAsset(
                            contentView.Prefab,
                            contentView.Path,
                            contentView.Extension,
                            contentView.Source,
                            typeof(GameObject),
                            (obj) =>
                                {

                                }
                            );
                        var viewPrefab = go as GameObject;
                        var viewGo = NGUITools.AddChild(targetCell.BuildingPlace, viewPrefab);
                        var view = viewGo.GetComponent<UiBuildingView>();

                        Buildings[building] = view;
                        view.SetFriend(IsFriend);

                        view.Init(_stateManager, new Dictionary<string, object> {

                                { "buildingTemplate", buildingTemplate.Value },
                                { "building", building },
                                { "buildingView", buildingTemplateView },
                                { "dragObjectPlace", DragObjectPlace },
                                { "cells", Cells },
                                { "resourceViews", ResourceViews },
                                {"buildings", Buildings },
                                {"uiBuilderView",this} });

                        if (building.CheckIsUnderConstruction() || building.CheckAlmostCompleted())
                        {
                            view.CreateConstructionObjectInstant(false);
                        }

                        countInstance++;
                    }
                }
            }
            
            UpdateRoad();

            yield break;
        }

        /// <summary>
        /// Only mine views have a HUD to toggle; all other views are ignored.
        /// </summary>
        public void ToggleBuildingsHud(bool isActive)
        {
            foreach (KeyValuePair<Building, UiBuildingView> pair in Buildings)
            {
                if (pair.Value is UiMineBuildingView)
                {
                    var mineView = pair.Value as UiMineBuildingView;
                    mineView.HudToggle(isActive);
                }
            }
        }

        /// <summary>
        /// Returns the view of the first placed building, in template order, that is under
        /// construction; returns null if there is none.
        /// </summary>
        public UiBuildingView GetUnderConstructionBuildingView()
        {
            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                var buildingTemplateView = BuilderMapView.BuildingsView[buildingTemplate.Value.Id];
                var template = buildingTemplate.Value;

                foreach (var buildingKeyValue in template.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;
                    if (building.Cells.Count > 0 && building.CheckIsUnderConstruction())
                    {
                        return Buildings[building];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the view of the first placed building of the given template; returns null if the
        /// template is unknown or none of its buildings is placed.
        /// </summary>
        public UiBuildingView GetBuildingViewByTemplateId(string templateId)
        {
            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                if (buildingTemplate.Value.Id == templateId)
                {
                    foreach (var buildingKeyValue in buildingTemplate.Value.GetCollection())
                    {
                        var building = (Building)buildingKeyValue.Value;
                        if (building.Cells.Count > 0)
                        {
                            return Buildings[building];
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Updates the existing present box. A box must already exist through CreateBox, because
        /// ChangePresentBoxAmount reads its component.
        /// </summary>
        public void OnReceive(CoreParams cp, IModelParams param)
        {
            ChangePresentBoxAmount();
        }

        #region Box Presents
        /// <summary>
        /// Counts every income entry across all presents and picks a box size. A count of 0 creates
        /// nothing and leaves any earlier box in place.
        /// </summary>
        void CreatePresentBox()
        {
            int count = 0;
            foreach (var present in _stateManager.Player.Presents)
            {
                foreach (KeyValuePair<string, List<long>> unit in present.Value.Income)
                {
                    count += unit.Value.Count;
                }
            }

            if (count > LargeAmountBoxs)
            {
                CreateBox(PresentBoxs, PresentBoxeTypes.Large);
            }
            else
                if (count > MediumAmountBoxs && count <= LargeAmountBoxs)
            {
                CreateBox(PresentBoxs, PresentBoxeTypes.Medium);
            }
            else
                if (count > 0)
            {
                CreateBox(PresentBoxs, PresentBoxeTypes.Small);
            }
        }

        void CreateBox(GameObject box, PresentBoxeTypes type)
        {
            // Only one box exists at a time; the previous one is destroyed first.
            if (_currentPresentBox != null)
            {
                Destroy(_currentPresentBox);
            }
            _currentPresentBox = Instantiate(box, Vector3.zero, Quaternion.identity) as GameObject;

            if (_currentPresentBox != null)
            {
                // Instantiate places it at the world origin with no parent, so it is parented to
                // PresentsPlace and its scale and position are reset.
                _currentPresentBox.transform.parent = PresentsPlace.transform;
                _currentPresentBox.transform.localScale = Vector3.one;
                _currentPresentBox.transform.localPosition = Vector3.zero;

                _currentPresentBox.GetComponent<PresentsController>().Init(_stateManager, type);
            }
        }

        /// <summary>
        /// Same thresholds as CreatePresentBox, but a count of 0 sets the box to Empty instead of
        /// skipping it. For example, with Medium 5 and Large 10, a count of 3 gives Small.
        /// </summary>
        void ChangePresentBoxAmount()
        {
            int count = 0;
            var controller = _currentPresentBox.GetComponent<PresentsController>();
            foreach (var present in _stateManager.Player.Presents)
            {
                foreach (KeyValuePair<string, List<long>> unit in present.Value.Income)
                {
                    count += unit.Value.Count;
                }
            }

            if (count > LargeAmountBoxs)
            {
                controller.GetPresents(PresentBoxeTypes.Large);
            }
            else
                if (count > MediumAmountBoxs && count <= LargeAmountBoxs)
            {
                controller.GetPresents(PresentBoxeTypes.Medium);
            }
            else
                if (count == 0)
            {
                controller.GetPresents(PresentBoxeTypes.Empty);
            }
            else
            {
                controller.GetPresents(PresentBoxeTypes.Small);
            }
        }
        #endregion

        #region garbage
        /// <summary>
        /// Places destroyed-house garbage on cells 24, 31 and 61 and a destroyed coop on cell 41.
        /// Each one also becomes a city manager obstacle, so this must run after
        /// InitializeResources has created CityManager.
        /// </summary>
        public void SetGarbage()
        {
            var content = _stateManager.Views.ContentsView["destroyed_house"];
            List<int> cells = new List<int>() { 24, 31, 61 };
            var go = AssetManager.LoadAsset(
                       content.Prefab,
                       content.Path,
                       content.Extension,
                       content.Source,
                       typeof(GameObject),
                       (obj) =>
                       {
                       }
           ) as GameObject;

            var content2 = _stateManager.Views.ContentsView["destroyed_chicken_coop"];
            List<int> cells2 = new List<int>() { 41 };
            var go2 = AssetManager.LoadAsset(
                       content2.Prefab,
                       content2.Path,
                       content2.Extension,
                       content2.Source,
                       typeof(GameObject),
                       (obj) =>
                       {
                       }
           ) as GameObject;

            foreach (var cell in cells)
            {
                // The garbage is parented beside the cell, under the cell's own parent, and placed
                // at the cell's local position.
                var viewGo = Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject;
                viewGo.transform.parent = Cells[cell].gameObject.transform.parent;
                viewGo.transform.localPosition = Cells[cell].gameObject.transform.localPosition;
                viewGo.transform.localScale = Vector3.one;
                var view = viewGo.GetComponent<UiGarbageView>();
                // Integer division: cell 24 gives 200 * 3 = 600, cell 61 gives 200 * 7 = 1400.
                view.Init(_stateManager, this, 200 * (cell / 8));
                _garbageObjects.Add(view);
                CityManager.AddObstacle(cell, CityManager.BuildingObstacleNavPrefab);
            }

            foreach (var cell2 in cells2)
            {
                var viewGo = Instantiate(go2, Vector3.zero, Quaternion.identity) as GameObject;
                viewGo.transform.parent = Cells[cell2].gameObject.transform.parent;
                viewGo.transform.localPosition = Cells[cell2].gameObject.transform.localPosition;
                viewGo.transform.localScale = Vector3.one;
                var view = viewGo.GetComponent<UiGarbageView>();
                view.Init(_stateManager, this, 200 * (cell2 / 8));
                _garbageObjects.Add(view);
                CityManager.AddObstacle(cell2, CityManager.BuildingObstacleNavPrefab);
            }
        }

        #endregion

        /// <summary>
        /// Moves the tutorial's starting buildings onto fixed cells. Templates not listed keep cell
        /// 0 and are skipped, so cell 0 cannot be a target.
        /// </summary>
        public void BuildFenceTutorial()
        {
            var places = new List<BuildingObjectView>();
            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                foreach (var buildingKeyValue in buildingTemplate.Value.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;

                    if (building.Cells.Count > 0)
                    {
                        var cell = 0;
                        if (buildingTemplate.Value.Id == "townhall")
                        {
                            cell = 43;
                        }
                        else
                            if (buildingTemplate.Value.Id == "house")
                        {
                            cell = 61;
                        }
                        else
                            if (buildingTemplate.Value.Id == "chicken_coop")
                        {
                            cell = 58;
                        }
                        else
                            if (buildingTemplate.Value.Id == "storage_gold")
                        {
                            cell = 41;
                        }
                        else
                            if (buildingTemplate.Value.Id == "storage_food")
                        {
                            cell = 46;
                        }
                        else
                            if (buildingTemplate.Value.Id == "heroes_tavern")
                        {
                            cell = 27;
                        }

                        if (cell != 0)
                        {
                            GameLogger.Log("Place " + buildingTemplate.Value.Id + " on cell " + cell);
                            places.Add(new BuildingObjectView() { Building = building, Template = buildingTemplate.Value, CellId = cell });
                        }
                    }
                }
            }
            // Commits the new positions to the model. ClearMap and PlaceBuildings then rebuild
            // every view so the views match it, and clicks stay locked afterwards.
            BuilderMap.Place(places, true);

            ClearMap();
            StartCoroutine(PlaceBuildings());
            LockClickOnBuildings(true);
        }

        /// <summary>
        /// Stores the flag and applies it to existing views only; a view created later does not get
        /// it from this call.
        /// </summary>
        public void LockClickOnBuildings(bool enableLock)
        {
            BuildingsClickLocked = enableLock;

            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                foreach (var buildingKeyValue in buildingTemplate.Value.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;
                    if (Buildings.ContainsKey(building))
                    {
                        Buildings[building].LockClick(enableLock);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when no highlight is active. The caller's list itself is kept and edited, with
        /// occupied cells removed in a second pass so the list is not changed while it is being
        /// enumerated.
        /// </summary>
        public void BuildFenceTutorialSpawnTargetCells(List<int> cellsToHighlight)
        {
            if (HighlightedCells == null)
            {
                HighlightedCells = cellsToHighlight;
                var excluded = new List<int>();
                foreach (var highlight in HighlightedCells)
                {
                    if (!CheckCellIsFree(highlight))
                    {
                        excluded.Add(highlight);
                    }
                }
                foreach (var e in excluded)
                {
                    HighlightedCells.Remove(e);
                }

                foreach (var cell_id in HighlightedCells)
                {
                    Cells[cell_id].SetHighlighted(true);
                }

                // hack to force state switch
                var uiBuildingViews = DragObjectPlace.GetComponentInChildren<UiBuildingView>();
                if (uiBuildingViews != null)
                {
                    uiBuildingViews.OnSpringPositionFinished();
                }
            }
        }

        /// <summary>
        /// Checks the model, not the views: a cell is taken if any building's cell list contains
        /// it.
        /// </summary>
        bool CheckCellIsFree(int cellId)
        {
            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                foreach (var buildingKeyValue in buildingTemplate.Value.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;
                    if (building.Cells != null && building.Cells.Count > 0)
                    {
                        foreach (var cell in building.Cells)
                        {
                            if (cell == cellId)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Makes every garbage object clickable and fires its "Arrow" animator trigger.
        /// </summary>
        public void ActivateGarbage()
        {
            foreach (var g in _garbageObjects)
            {
                g.GetComponent<UiGarbageView>().CanActivate = true;
                g.GetComponent<Animator>().SetTrigger("Arrow");
            }
        }

        /// <summary>
        /// Returns early while any garbage object that still exists is not activated; destroyed
        /// entries compare equal to null and count as cleared.
        /// </summary>
        public void RefreshGarbage()
        {
            if (_garbageObjects.Count > 0)
            {
                foreach (var g in _garbageObjects)
                {
                    if (g != null && !g.Activated)
                    {
                        return;
                    }
                }

                if (GarbageCleaned != null)
                {
                    GarbageCleaned();
                }
            }
            else
            {
                if (GarbageCleaned != null)
                {
                    GarbageCleaned();
                }
            }
        }

        /// <summary>
        /// Called from Update whenever the countdown has run out. It returns without spawning on
        /// old devices, and during the tutorial before battle "0" has a score.
        /// </summary>
        void SpawnFriendTotemsShip()
        {
            if (ScreenInfo.IsOldDevice()) return;

            if (_stateManager.TutorialDirector.IsEnabled &&
                _stateManager.Player.PveMaps["0"].Zones["0"].Battles["0"].Score == 0)
            {
                _timeToSpawnFriendTotemShip = 60.0f;
                return;
            }

            var ship = _stateManager.Display.AddChild(TotemsShipPlace, "friend_totems_ship", true);
            if (ship != null)
            {
                ship.transform.localScale = Vector3.one;
                // The ship starts 2000 units to the left. The next spawn comes after lifetime +
                // speed seconds; for example, lifetime 40 and speed 10 give 50 seconds.
                ship.transform.localPosition = new Vector3(-2000.0f, 0, 0);

                var speed = UnityEngine.Random.Range(6.0f, 14.0f);
                var lifetime = UnityEngine.Random.Range(32.0f, 44.0f);

                _friendTotemShip = ship.GetComponent<FriendTotemsShip>();
                _friendTotemShip.Init(_stateManager, lifetime);

                _timeToSpawnFriendTotemShip = lifetime + speed;
            }
        }

        /// <summary>
        /// Creates a draggable purchase preview for a template under DragObjectPlace. Without a
        /// highlight it uses the next free cell after prevBuildCellId, or the template's free place
        /// when there is no previous cell or no next one. With placeOnHighlighted it uses the first
        /// highlighted cell.
        /// </summary>
        public void CreateBuildingTemplateObject(BuildingTemplate buildingTemplate, int prevBuildCellId = -1, bool placeOnHighlighted = false, bool lockToMouse = false)
        {
            if (IsFriend) return;

            IList<int> CellsId = new List<int>();
            if (!placeOnHighlighted)
            {
                if (prevBuildCellId == -1)
                {
                    CellsId = _stateManager.Player.BuilderMaps["0"].GetFreeBuildingPlace(buildingTemplate);
                }
                else
                {
                    var nextCell = _stateManager.Player.BuilderMaps["0"].GetNextFreeCell(prevBuildCellId);
                    if (nextCell == -1)
                    {
                        CellsId = _stateManager.Player.BuilderMaps["0"].GetFreeBuildingPlace(buildingTemplate);
                    }
                    else
                    {
                        CellsId.Add(nextCell);
                    }
                }
            }
            else if (HighlightedCells.Count > 0)
            {
                CellsId.Add(HighlightedCells[0]);
            }

            // If no cell was found, nothing is created and any earlier preview is left as it is.
            if (CellsId.Count > 0)
            {
                var buildingTemplateView = _stateManager.Views.BuilderMapsView["0"].BuildingsView[buildingTemplate.Id];

                // A new building always starts from level "0"'s view.
                var currentLevelView = buildingTemplateView.LevelsView["0"];
                var contentView = _stateManager.Views.ContentsView[currentLevelView.Content];

                var go = AssetManager.LoadAsset(
                    contentView.Prefab,
                    contentView.Path,
                    contentView.Extension,
                    contentView.Source,
                    typeof(GameObject),
                    (obj) =>
                        {

                        }
                    );
                var viewPrefab = go as GameObject;
                var viewGo = NGUITools.AddChild(DragObjectPlace, viewPrefab);

                _currentBuildingTemplateView = viewGo.GetComponent<UiBuildingView>();
                if (_currentBuildingTemplateView == null)
                    _currentBuildingTemplateView = viewGo.GetComponent<UiFenceBuildingView>();

                _currentBuildingTemplateView.InitWithTemplate(_stateManager, new Dictionary<string, object> { 
                    { "buildingTemplate", buildingTemplate }, 
                    { "dragObjectPlace", DragObjectPlace }, 
                    { "cells", Cells }, 
                    { "currentCellId", CellsId[0] },
                    { "buildings", Buildings }, 
                    {"uiBuilderView",this}, 
                    { "lockToMouse", lockToMouse } });

                // Stored so that OnBuildingBought can find this preview when the purchase event
                // arrives; a second preview for the same template replaces the entry.
                BuyBuildingsTemplate[buildingTemplate] = _currentBuildingTemplateView;

                _currentBuildingTemplateView.ColliderScaleUp();

                // Events
                _currentBuildingTemplateView.EnableDrag();
            }
        }

        /// <summary>
        /// While painting, every building's drag collider is turned off so that clicks reach the
        /// cells; a right click in Update leaves paint mode.
        /// </summary>
        public void SetPaintCellMode(bool enable, string paintId)
        {
            PaintCellsMode = enable;
            foreach (var cell in Cells)
            {
                cell.SetPaintMode(enable, paintId);
            }

            foreach (var buildingTemplateView in Buildings.Values)
            {
                var dragObject = buildingTemplateView.DragObject.gameObject.GetComponent<BoxCollider>();
                dragObject.enabled = !enable;
            }
        }

        /// <summary>
        /// Moves views and cells into inventory editing. Cells get their busy flags from the model,
        /// the city manager is paused and hidden, construction particles stop, and roads are hidden
        /// on the first 72 cells.
        /// </summary>
        public void SwitchToInventoryMode()
        {
            InventoryMode = true;
            var screen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (screen != null)
            {
                var invView = screen.InventoryView;
                foreach (var buildingTemplateView in Buildings.Values)
                {
                    buildingTemplateView.SetInventoryMode(true);
                    buildingTemplateView.SetInventoryView(invView);
                }
            }

            var busyCells = _stateManager.Player.BuilderMaps["0"].GetBusyCells();
            for (int i = 0; i < Cells.Count; i++)
            {
                Cells[i].IsBusy = busyCells.Contains(i);
            }

            CityManager.PauseAndHide();

            foreach (var building in Buildings.Values)
            {
                if (building.ConstructionObject)
                    building.StartParticleGenerators(false);
            }

            for (int j = 0; j < 72; j++)
            {
                Cells[j].ChangeRoadState(false);
            }
        }

        /// <summary>
        /// Clears inventory flags on views and shows roads again; it does not resume the city
        /// manager or restart particles.
        /// </summary>
        public void SwitchToBuilderMode()
        {
            InventoryMode = false;
            var screen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (screen != null)
            {
                var invView = screen.InventoryView;
                foreach (var buildingTemplateView in Buildings.Values)
                {
                    buildingTemplateView.SetInventoryMode(false);
                    buildingTemplateView.SetInventoryView(invView);
                }
            }

            for (int j = 0; j < 72; j++)
            {
                Cells[j].ChangeRoadState(true);
            }
        }

        /// <summary>
        /// Returns false if any building that is not completed has no view, and true otherwise.
        /// </summary>
        public bool CheckUnderConstructionBuildings()
        {
            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                var template = buildingTemplate.Value;

                foreach (var buildingKeyValue in template.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;

                    if (!building.CheckCompleted())
                    {
                        if (!Buildings.ContainsKey(building))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Commits building moves made by dragging. Only views with NewCellId above 0 that differ
        /// from the model's first cell count; for example, a building at cell 12 whose view has
        /// NewCellId 20 is moved.
        /// </summary>
        public void ApplyNewBuildingsPlaces()
        {
            if (BuildingsPositionChanged)
            {
                var places = new List<BuildingObjectView>();
                foreach (var buildingPair in Buildings)
                {
                    var building = buildingPair.Key;
                    var bView = buildingPair.Value;
                    if (building.Cells.Count > 0 && bView != null && bView.NewCellId > 0 && bView.NewCellId != building.Cells[0])
                    {
                        places.Add(new BuildingObjectView() { Building = building, Template = bView.BuildingTemplate, CellId = bView.NewCellId });
                    }
                }

                if (places.Count > 0)
                {
                    BuilderMap.Place(places, false);
                }

                BuildingsPositionChanged = false;
            }
        }

        /// <summary>
        /// Writes inventory edits to the model. Placed buildings without a view were put into
        /// inventory; if any of them is in the "economics" category, it returns false before
        /// anything changes, and the city manager stays paused.
        /// </summary>
        public bool ApplyInventoryChanges()
        {
            var removes = new List<BuildingObjectView>();
            var places = new List<BuildingObjectView>();

            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                var buildingTemplateView = BuilderMapView.BuildingsView[buildingTemplate.Value.Id];
                var template = buildingTemplate.Value;

                foreach (var buildingKeyValue in template.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;
                    if (!Buildings.ContainsKey(building) && building.Cells.Count > 0)
                    {
                        if (buildingTemplateView.Category == "economics")
                        {
                            return false;
                        }

                        removes.Add(new BuildingObjectView() { Building = building, Template = buildingTemplate.Value, CellId = -1 });
                    }
                }
            }

            CityManager.ResumeAndShow();

            if (removes.Count > 0)
            {
                // Removals are sent to the model before the placements collected below.
                BuilderMap.Remove(removes, false);
            }

            foreach (var buildingViewPair in Buildings)
            {
                // A view is re-placed at InventoryCells[0] if any of the model's cells is missing
                // from its inventory cells, or if the model has no cells because the building came
                // out of inventory.
                foreach (var cell_id in buildingViewPair.Key.Cells)
                {
                    if (!buildingViewPair.Value.InventoryCells.Contains(cell_id))
                    {
                        buildingViewPair.Value.ObjectView.CellId = buildingViewPair.Value.InventoryCells[0];
                        places.Add(buildingViewPair.Value.ObjectView);
                        break;
                    }
                }

                if (buildingViewPair.Key.Cells.Count == 0)
                {
                    buildingViewPair.Value.ObjectView.CellId = buildingViewPair.Value.InventoryCells[0];
                    places.Add(buildingViewPair.Value.ObjectView);
                }
            }

            if (places.Count > 0)
            {
                BuilderMap.Place(places, false);
            }

            var screen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (screen != null)
            {
                var invView = screen.InventoryView;
                foreach (var buildingTemplateView in Buildings.Values)
                {
                    buildingTemplateView.SetInventoryMode(false);
                    buildingTemplateView.SetInventoryView(invView);
                }
            }

            foreach (var building in Buildings)
            {
                // Particles restart only for construction objects that are not almost completed.
                if (building.Value.ConstructionObject && !building.Key.CheckAlmostCompleted())
                {
                    building.Value.StartParticleGenerators(true);
                }
            }
            InventoryMode = false;
            UpdateRoad();
            return true;
        }

        /// <summary>
        /// Discards inventory edits by destroying all views and rebuilding them from the unchanged
        /// model.
        /// </summary>
        public void RevertInventoryChanges()
        {
            InventoryMode = false;
            CityManager.ResumeAndShow();
            ClearMap();
            PlaceBuildingsAfterInventory();

            foreach (var building in Buildings)
            {
                if (building.Value.ConstructionObject && !building.Key.CheckAlmostCompleted())
                {
                    building.Value.StartParticleGenerators(true);
                }
            }
            UpdateRoad();
        }

        /// <summary>
        /// Before destroying the views, reconciles defence effects. A building that is placed in
        /// the model but has no view pays its price; a building with a view but no cells in the
        /// model is awarded its reward. Buildings is left empty, so callers must place views again.
        /// </summary>
        public void ClearMap()
        {
            foreach (var buildingTemplate in BuilderMap.Buildings)
            {
                foreach (var buildingKeyValue in buildingTemplate.Value.GetCollection())
                {
                    var building = (Building)buildingKeyValue.Value;
                    if (building.Cells.Count > 0 && !Buildings.ContainsKey(building))
                    {
                        building.Level.DefenceEffectPrice.Pay();
                    }

                    if (building.Cells.Count == 0 && Buildings.ContainsKey(building))
                    {
                        building.Level.DefenceEffectReward.Award();
                    }
                }
            }

            foreach (var buildingPair in Buildings.Values)
            {
                buildingPair.DoDestroy();
            }

            Buildings.Clear();
        }

        #region Callbacks & observers
        /// <summary>
        /// Turns the purchase preview for the bought template into a real building view. A preview
        /// must exist in BuyBuildingsTemplate, which means the purchase started from
        /// CreateBuildingTemplateObject.
        /// </summary>
        void OnBuildingBought(CoreParams cp, IModelParams param)
        {
            var buildingParams = param as BuildingTemplateParams;

            var building = buildingParams.Building;
            var buildingTemplate = buildingParams.Template;

            var dragObject = BuyBuildingsTemplate[buildingTemplate];
            BuyBuildingsTemplate.Remove(buildingTemplate);

            var buildingTemplateView = _stateManager.Views.BuilderMapsView["0"].BuildingsView[buildingTemplate.Id];

            if (!Buildings.ContainsKey(building))
            {
                Buildings.Add(building, dragObject);
            }

            // The preview is initialized again with the real building, so it now takes the same
            // parameters as views from PlaceBuildings.
            dragObject.Init(_stateManager, new Dictionary<string, object> {
                       {"buildingTemplate", buildingTemplate },
                       { "building", building },
                       { "buildingView", buildingTemplateView },
                       { "dragObjectPlace", DragObjectPlace },
                       { "cells", Cells },
                       { "resourceViews", ResourceViews },
                       {"buildings", Buildings },
                       {"uiBuilderView",this} 
                   }
            );

            CityManager.BuildingViewCreated(dragObject);

            dragObject.AcceptBuilding(true);

            // Passes a copy of the cell list to the city manager.
            CityManager.BuildingPlaced(building, new List<int>(building.Cells));

            UpdateRoad();
        }

        /// <summary>
        /// Tells the city manager about each placed building, then rebuilds roads; roads are
        /// rebuilt even if the parameters are of another type.
        /// </summary>
        void OnBuildingPlaced(CoreParams cp, IModelParams param)
        {
            var pl = param as BuildingsParams;

            if (pl != null)
            {
                foreach (var buildingParams in pl.Buildings)
                {
                    CityManager.BuildingPlaced(buildingParams.Key, buildingParams.Key.Cells as List<int>);
                }
            }

            UpdateRoad();
        }

        /// <summary>
        /// Chains the next "multiply" build. If the last preview was not cancelled, the template's
        /// level "0" price and requirements pass, and no preview is currently under
        /// DragObjectPlace, a new preview starts next to the previous cell.
        /// </summary>
        void OnBuildingUpgradeCompleted(CoreParams cp, IModelParams param)
        {
            if (_currentBuildingTemplateView != null && _currentBuildingTemplateView.BuildingView.BuildType == "multiply" && !_currentBuildingTemplateView.CancelMultiplyBuild)
            {
                var currentBuilding = _currentBuildingTemplateView.BuildingTemplate;
                if (currentBuilding.Levels["0"].Price.Check()
                    && currentBuilding.Levels["0"].Requirement.Check()
                    && currentBuilding.Requirement.Check()
                    && DragObjectPlace.transform.childCount == 0)
                {
                    CreateBuildingTemplateObject(_currentBuildingTemplateView.BuildingTemplate, _currentBuildingTemplateView.CurrentCellId);
                }
            }
        }
        #endregion

        public void OnChangeOrientation(bool isFriendScreen = false)
        {

            // Example: with Match3Map.Height 8, this is 8 * 140 / 2 = 560, plus 260 = 820. On a
            // 1080-pixel-high screen posY is 540 - 820 = -280, so the vertical mobile y becomes
            // 280 + 58 = 338.
            var gridWidth = Match3Map.Height * 140f / 2f;


            float offset = 260f;

            gridWidth += offset;

            var screenHeight = ScreenInfo.GetPixelScreenSizes().y / 2.0f;
            var posY = (screenHeight - gridWidth);

            if(ScreenInfo.IsMobile)
            {
                // Only on mobile are the camera sizes also adapted to the orientation.
                Root.transform.localPosition = ScreenInfo.IsHorizontal ? new Vector3(50, 0, 0) : new Vector3(0, -posY + 58);
                SetupCameras(_stateManager);
            }
            else
            {
                Root.transform.localPosition = ScreenInfo.IsHorizontal ? new Vector3(101, -90, 0) : new Vector3(isFriendScreen ? 0 : 60, -posY);
            }
            
        }

        /// <summary>
        /// Per-frame upkeep: shrinks the highlight list, counts down to the friend ship and leaves
        /// paint mode on a right click.
        /// </summary>
        void Update()
        {
            if (HighlightedCells != null)
            {
                if (HighlightedCells.Count == 0)
                {
                    HighlightedCells = null;
                }
                else
                {
                    // At most one unhighlighted cell is removed per frame; the break avoids
                    // skipping an entry after RemoveAt shifts the list.
                    for (int i = 0; i < HighlightedCells.Count; i++)
                    {
                        if (!(Cells[HighlightedCells[i]].IsHighlighted()))
                        {
                            HighlightedCells.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            if (_timeToSpawnFriendTotemShip > 0.0f)
            {
                _timeToSpawnFriendTotemShip -= Time.deltaTime;
            }
            else
            {
                SpawnFriendTotemsShip();
            }

            if (Input.GetMouseButtonDown(1) && PaintCellsMode)
            {
                SetPaintCellMode(false, string.Empty);
            }
        }

        /// <summary>
        /// Uses _viewBG, so it needs InitializeResources to have run.
        /// </summary>
        void SetupCameras(StateManager stateManager)
        {
            SetCameraSize(stateManager.Display.GameCamera);
            SetCameraSize(stateManager.Display.BackgroundCamera);
            SetCameraSize(stateManager.Display.EffectsCamera);
            SetCameraSize(stateManager.Display.Match3UICamera);
        }

        void SetCameraSize(Camera cam)
        {
            cam.orthographicSize = !ScreenInfo.IsHorizontal ? _viewBG.CameraSizeVertical : _viewBG.CameraSizeHorizontal;
        }

        /// <summary>
        /// Does something only on mobile, and sets all four cameras back to size 1.
        /// </summary>
        public void ResetCameras(StateManager stateManager)
        {
            if (!ScreenInfo.IsMobile)
                return;

            if (stateManager != null && stateManager.Display != null)
            {
                stateManager.Display.GameCamera.orthographicSize = 1;
                stateManager.Display.BackgroundCamera.orthographicSize = 1;
                stateManager.Display.EffectsCamera.orthographicSize = 1;
                stateManager.Display.Match3UICamera.orthographicSize = 1;
            }
        }

        /// <summary>
        /// Tears the board down. Coroutines stop first so that InitializeResources cannot go on
        /// with cleared fields. The event handlers are then detached, and previews, building views
        /// and cells are destroyed. Collections are set to null, so any later call on this view
        /// throws.
        /// </summary>
        public void DoDestroy()
        {
            StopAllCoroutines();

            BuilderMap.Event.Detach(BuilderMap.Buildings.BuildingTemplateEvent.bought, OnBuildingBought);
            BuilderMap.Event.Detach(BuilderMap.BuilderMapEvent.BuildingTemplateEvent.Building.placed, OnBuildingPlaced);

            BuilderMap.Buildings.Event.Detach(BuilderMap.Buildings.BuildingTemplateEvent.Building.upgrade_completed, OnBuildingUpgradeCompleted);

            OnFinishInited = null;
            GarbageCleaned = null;

            // A bought preview was already moved out of BuyBuildingsTemplate into Buildings, so
            // these two loops destroy separate views.
            foreach (var buildingPair in BuyBuildingsTemplate)
            {
                buildingPair.Value.DoDestroy();
            }

            BuyBuildingsTemplate.Clear();
            BuyBuildingsTemplate = null;

            foreach (var buildingPair in Buildings)
            {
                buildingPair.Value.DoDestroy();
            }

            Buildings.Clear();
            Buildings = null;

            foreach (var c in Cells)
            {
                c.DoDestroy();
            }

            Cells.Clear();
            Cells = null;
            BuilderCellPrefab = null;

            BuildingHighlighters.Clear();
            BuildingHighlighters = null;
            ResourceViews.Clear();
            ResourceViews = null;

            _garbageObjects.Clear();
            _garbageObjects = null;

            if (CityManager != null)
                CityManager.Destroy();
            CityManager = null;

            if (_updateBuildingsTimer != null)
                _updateBuildingsTimer.Dispose();


            if (TotemShip != null)
                TotemShip.DoDestroy();
            TotemShip = null;
            TextureForBackground = null;
            _friendTotemShip = null;
            BackgroundController = null;

            Destroy(gameObject);
        }

        /// <summary>
        /// Also stops coroutines when Unity destroys the object without going through DoDestroy.
        /// </summary>
        void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
