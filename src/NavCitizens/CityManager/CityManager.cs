/*
 * Fills a town grid with animated characters (civilians, guards, six hero kinds, builders, crabs
 * and chickens) and keeps a set of navigation obstacle objects in step with the buildings placed
 * on that grid. Init stores the builder or field view taken from its parameter dictionary, resets
 * shared state and starts InitializeResources, which loads every character prefab asynchronously
 * and waits until a counter of pending loads reaches zero. It then reads shelters, townhall and
 * tavern from the view, subscribes to building events and spawns the first population. Building
 * events, on-air callbacks and placement calls all lead to RefreshBuildingsInBuilder or
 * RefreshBusyCells, which destroy and recreate every obstacle from the current cell lists. Once
 * initialized and not paused, Update tops up missing characters whenever no spawn coroutine is
 * pending, steps each citizen, starts talk events and checks the mouse against crabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.framework.models.buildings;
using Assets.framework.models.heroes;
using Assets.framework.models.map;
using Assets.framework.models.resources.expiringResources;
using Assets.game;
using Assets.game.Components;
using Assets.game.logger;
using Assets.game.match3.model;
using Assets.game.stateManager;
using Assets.game.views;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Field;
using Assets.NavCitizens.CityManager.Citizen;
using Assets.NavCitizens.CityManager.Crab;
using UnityEngine;

namespace Assets.NavCitizens.CityManager
{
    /// <summary>
    /// A MonoBehaviour: Update runs once per frame and every spawn or door coroutine runs on this
    /// component, so destroying its GameObject ends both.
    /// </summary>
    public class CityManager : MonoBehaviour
    {
        #region fields

        /// <summary>
        /// Civilians spawned on top of the per-shelter amount; InitializeResources lowers it to 1
        /// on old devices.
        /// </summary>
        private int _initCitizensCount = 3;

        /// <summary>
        /// Instantiated once per citizen as its navigation object under this transform; the visible
        /// citizen is a separate object under CitizensRoot, and the controller receives both in
        /// Init.
        /// </summary>
        public GameObject CitizenNavPrefab;

        /// <summary>
        /// Obstacle placed on each cell occupied by an ordinary building.
        /// </summary>
        public GameObject BuildingObstacleNavPrefab;

        /// <summary>
        /// Obstacle placed on the single recorded cell of the townhall and of the heroes tavern.
        /// </summary>
        public GameObject TownhallObstacleNavPrefab;

        /// <summary>
        /// Obstacle placed on field cells that hold an element but no building.
        /// </summary>
        public GameObject CellObstacleNavPrefab;

        /// <summary>
        /// Parent for every visible character; InitializeResources replaces it with the
        /// CitizensPlace of whichever view is active.
        /// </summary>
        public GameObject CitizensRoot;

        public GameObject CrabNavPrefab;

        public GameObject ChickenNavPrefab;

        /// <summary>
        /// Вызывается, когда здание начали отстраивать в билдере
        /// </summary>
        public Action OnAirBuilding;

        /// <summary>
        /// Вызывается по окончанию инициализации
        /// </summary>
        public Action OnFinishInited;

        /// <summary>
        /// Overwritten in Init with the display camera; Update uses it to project the mouse into
        /// world space for crab hover checks.
        /// </summary>
        public Camera GameCamera;

        /// <summary>
        /// Set to 5 whenever a non-null build target is set, and reset to 0 by Update once
        /// BuildTarget is null again.
        /// </summary>
        public int BuildersNeeded;

        private StateManager _stateManager;

        private UiBuilderView _builderView;

        private FieldView _fieldView;

        /// <summary>
        /// Прирост жителей в домах
        /// </summary>
        private int CitizensPerShelter = 1;

        /// <summary>
        /// Chicken count at the last coop spawn; CreateChickens subtracts it from the food gap, and
        /// Update only spawns again when the current count differs from it.
        /// </summary>
        private int _chickensLastCount;

        /// <summary>
        /// One per available current construction in the builder map, so it is 0 in the field view
        /// unless the old-device branch sets it to 1.
        /// </summary>
        private int _buildersMax;

        /// <summary>
        /// Each hero limit is 0 or 1: 1 only when the hero with the matching string key is bought
        /// and its requirement check passes.
        /// </summary>
        private int _maxHero0;
        private int _maxHero1;
        private int _maxHero2;
        private int _maxHero3;
        private int _maxHero4;
        private int _maxHero5;

        /// <summary>
        /// Прирост стражей внутри города
        /// </summary>
        private int GuardsPerShelter = 1;

        /// <summary>
        /// Built in Init with one list per type except crab and chicken, which live in AllCrabs and
        /// AllChikens; indexing it with those two types throws KeyNotFoundException.
        /// </summary>
        public Dictionary<CitizenType, List<CitizenController>> CitizensListsDictionary;

        /// <summary>
        /// Filled by the prefab load callbacks in InitializeResources and read by every Instantiate
        /// of a visible character.
        /// </summary>
        public Dictionary<CitizenType, GameObject> CitizensPrefabsDictionary;

        public List<CrabController> AllCrabs = new List<CrabController>();

        public List<ChickenController> AllChikens = new List<ChickenController>();

        /// <summary>
        /// Cells treated as occupied by field elements; GetFreeCells returns every id from 0 to 71
        /// that is not in this list.
        /// </summary>
        private readonly List<int> _busyCells = new List<int>();

        /// <summary>
        /// Holds at most one obstacle object per cell id, because AddObstacle destroys any previous
        /// entry before storing the new one.
        /// </summary>
        private readonly Dictionary<int, GameObject> _obstacles = new Dictionary<int, GameObject>();

        /// <summary>
        /// Cells covered by buildings, copied in RefreshBusyCells and read by
        /// GetFreePlaceNearTownhall.
        /// </summary>
        private readonly List<int> _buildingCells = new List<int>();

        /// <summary>
        /// Cells of house and townhall buildings; its count multiplied by the per-shelter values
        /// gives the civilian and guard targets.
        /// </summary>
        private readonly List<int> _sheltersCells = new List<int>();
        /// <summary>
        /// Cells under the building currently being moved; CheckCitizensUnderBuilding chases
        /// citizens out of them.
        /// </summary>
        private List<int> _floatingBuildingCells = new List<int>();
        /// <summary>
        /// Rebuilt from scratch on each RefreshBuildingsInBuilder call and filled by
        /// DetectBuildingType with the cells of every visited building.
        /// </summary>
        private List<int> _buildingCellsRefreshed = new List<int>();

        /// <summary>
        /// -1 means no townhall was found; RefreshBuildingsInBuilder resets it to -1 before
        /// scanning.
        /// </summary>
        private int _townhallCell = -1;
        private int _tavernCell = -1;
        /// <summary>
        /// Countdown until the next talk event; the first one comes after 6 seconds and later ones
        /// after 5 to 8 seconds.
        /// </summary>
        private float _timeToSpawnTalkEvent = 6f;

        /// <summary>
        /// Number of CreateNewCitizen coroutines started but not yet reported through
        /// OnLoadCitizen; Update adds citizens only while it is zero. It is static, so all
        /// instances share one count, and Init resets it to 0.
        /// </summary>
        private static int _coroutinesCount;

        private int CrabsMax = 4;
        private int ChickensMax = 4;

        /// <summary>
        /// Seconds the moving building has stayed over the same cells; CheckCitizensUnderBuilding
        /// acts on each whole second of it.
        /// </summary>
        private float _floatTime;
        /// <summary>
        /// Citizens that should arrive falling; CreateCitizens spawns them first, and Update sets
        /// it to null before its first top-up.
        /// </summary>
        private IEnumerable<SpawnCitizenParameter> _spawnCitizensParameters;
        /// <summary>
        /// Null until the first RefreshBuildingsInBuilder, which creates it, so the field view
        /// never fills it.
        /// </summary>
        private List<int> _chickenCoopsCells;
        private bool _isPaused;
        /// <summary>
        /// Limits crab hover checks in Update to one every 0.2 seconds.
        /// </summary>
        private float _mouseCheckTimer;
        /// <summary>
        /// Per-type counts still to spawn, computed by GetCountOfNeedCitizens and reduced by
        /// falling spawns; a negative value spawns nothing.
        /// </summary>
        private int _citizensToAdd;
        private int _guardsToAdd;
        private int _toAddHeroes0;
        private int _toAddHeroes1;
        private int _toAddHeroes2;
        private int _toAddHeroes3;
        private int _toAddHeroes4;
        private int _toAddHeroes5;
        private int _buildersToAdd;
        /// <summary>
        /// Set only after the first spawn pass has been started; Update does nothing until then,
        /// and Destroy clears it.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Count of prefab loads still waiting for their callback.
        /// </summary>
        private int _prefabLoading;

        #endregion

        #region properties

        /// <summary>
        /// Keyed by the name of each object tagged JobPointsRoot; each value maps every descendant
        /// transform to a flag that starts as false.
        /// </summary>
        public Dictionary<string, Dictionary<Transform, bool>> JobPlaces { get; private set; }

        /// <summary>
        /// The building under construction that builders walk to; it is null when nothing is being
        /// built.
        /// </summary>
        public Building BuildTarget { get; private set; }

        public UiBuildingView TownhallBuildingView { get; private set; }

        public UiBuildingView CurrentOnAirBuildingView { get; private set; }

        /// <summary>
        /// Fifteen random points around the edges of the build target, refilled by
        /// CalculateEndPointsToTarget.
        /// </summary>
        public List<UnityEngine.Vector3> DestPoints { get; private set; }

        public UnityEngine.Vector3 DestPointsCenter { get; private set; }

        public bool PanicInTown { get; set; }

        #endregion

        #region private methods

        /// <summary>
        /// Runs as a coroutine from Init, so Init must have stored the state manager and the views
        /// first. It issues eleven prefab loads, waits until all have called back, prepares
        /// whichever view is present, applies the old-device limits, spawns citizens and crabs and
        /// finally raises OnFinishInited.
        /// </summary>
        private IEnumerator InitializeResources(List<SpawnCitizenParameter> citizensFallen)
        {
            CitizensPrefabsDictionary = new Dictionary<CitizenType, GameObject>();

            // The counter is raised before each load call, so a callback that runs at once still
            // leaves the count balanced at zero when all loads are done.
            _prefabLoading++;
            _stateManager.Display.LoadPrefab("civilian_citizen", true, obj => { CitizensPrefabsDictionary[CitizenType.Civilian] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("guard_citizen", true, obj => { CitizensPrefabsDictionary[CitizenType.Guard] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("citizen_hero_0", true, obj => { CitizensPrefabsDictionary[CitizenType.Hero0] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("citizen_hero_1", true, obj => { CitizensPrefabsDictionary[CitizenType.Hero1] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("citizen_hero_2", true, obj => { CitizensPrefabsDictionary[CitizenType.Hero2] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("citizen_hero_3", true, obj => { CitizensPrefabsDictionary[CitizenType.Hero3] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("citizen_hero_4", true, obj => { CitizensPrefabsDictionary[CitizenType.Hero4] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("citizen_hero_5", true, obj => { CitizensPrefabsDictionary[CitizenType.Hero5] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("builder_citizen", true, obj => { CitizensPrefabsDictionary[CitizenType.Builder] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("crab_citizen", true, obj => { CitizensPrefabsDictionary[CitizenType.Crab] = obj as GameObject; _prefabLoading--; });

            _prefabLoading++;
            _stateManager.Display.LoadPrefab("chicken_citizen", true, obj => { CitizensPrefabsDictionary[CitizenType.Chicken] = obj as GameObject; _prefabLoading--; });

            // If any load never calls back, this loop never ends and the manager stays
            // uninitialized.
            while (_prefabLoading > 0)
                yield return new WaitForEndOfFrame();

            // When both views were passed, only the builder branch runs.
            if (_builderView != null)
            {
                foreach (var hero in _stateManager.Player.Heroes)
                {
                    // Hero keys are compared as the strings "0" to "5"; any other key is ignored.
                    if (hero.Value.Bought && hero.Value.Requirement.Check())
                    {
                        if (hero.Key == "0")
                            _maxHero0 = 1;
                        else if (hero.Key == "1")
                            _maxHero1 = 1;
                        else if (hero.Key == "2")
                            _maxHero2 = 1;
                        else if (hero.Key == "3")
                            _maxHero3 = 1;
                        else if (hero.Key == "4")
                            _maxHero4 = 1;
                        else if (hero.Key == "5")
                            _maxHero5 = 1;
                    }
                }

                // For example, two available constructions out of three give _buildersMax 2.
                foreach (var currentConstruction in _builderView.BuilderMap.CurrentConstructions)
                {
                    if (currentConstruction.Value.Available)
                        _buildersMax += 1;
                }

                // Job places are read before CitizensRoot changes and before any citizen exists,
                // so newly spawned citizens can find them.
                InitJobPlaces();

                CitizensRoot = _builderView.CitizensPlace.gameObject;

                // Each building view already present gets the on-air hook; cells whose
                // BuildingPlace is gone are logged and skipped.
                foreach (var cell in _builderView.Cells)
                {
                    if (cell.BuildingPlace == null)
                    {
                        GameLogger.Log("cell.BuildingPlace destroyed");
                        continue;
                    }
                    var buildingView = cell.BuildingPlace.GetComponentInChildren<UiBuildingView>();
                    if (buildingView != null)
                    {
                        buildingView.OnAirStarted = RefreshBuildingsInBuilderOnAirStarted;
                    }
                }

                // This fills the shelter, townhall, tavern and obstacle data that
                // GetCountOfNeedCitizens and SetCitizenSpawnPosition read during the first spawn
                // below.
                RefreshBuildingsInBuilder();

                // CreateCitizens spawns these as falling citizens in the first pass only.
                _spawnCitizensParameters = citizensFallen;

                // Buying and starting an upgrade both make the building the build target, and
                // finishing an upgrade clears it; DetachEvents removes exactly these three
                // handlers.
                _builderView.BuilderMap.Buildings.Event.Attach(_builderView.BuilderMap.Buildings.BuildingTemplateEvent.Building.upgrade_started, OnBuildingUpgradeStarted, "*CityManager -> Init");
                _builderView.BuilderMap.Buildings.Event.Attach(_builderView.BuilderMap.Buildings.BuildingTemplateEvent.Building.buy, OnBuildingUpgradeStarted, "*CityManager -> Init");
                _builderView.BuilderMap.Buildings.Event.Attach(_builderView.BuilderMap.Buildings.BuildingTemplateEvent.Building.upgrade_completed, OnBuildingUpgradeCompleted, "*CityManager -> Init");

                // Initial chickens are spread at random, not around coops.
                CreateChickens(false);
            }
            else if (_fieldView != null)
            {
                // The field view has no building events, townhall, tavern or chickens: only busy
                // cells and shelters are read.
                InitJobPlaces();

                CitizensRoot = _fieldView.CitizensPlace.gameObject;

                RefreshPlacedBuildings();
            }

            // These limits are applied after the builder and hero maximums were computed and
            // replace them: one extra civilian, no guards, crabs, chickens or heroes, and one
            // builder.
            if (ScreenInfo.IsOldDevice())
            {
                _initCitizensCount = 1;
                CitizensPerShelter = 0;
                GuardsPerShelter = 0;
                CrabsMax = 0;
                ChickensMax = 0;
                _chickensLastCount = 0;
                _buildersMax = 1;
                _maxHero0 = 0;
                _maxHero1 = 0;
                _maxHero2 = 0;
                _maxHero3 = 0;
                _maxHero4 = 0;
                _maxHero5 = 0;
            }

            // Spawning is started before _isInitialized is set, so Update does not top up until
            // this first pass has raised the pending coroutine count.
            CreateCitizens();
            CreateCrabs();

            _isInitialized = true;


            if (OnFinishInited != null)
                OnFinishInited();
        }

        /// <summary>
        /// The param dictionary must not be null; its optional "UiBuilderView" and "FieldView"
        /// entries select the view, and an entry of another type becomes null through the as cast.
        /// Init resets state and then starts InitializeResources, so everything that needs prefabs
        /// waits for that coroutine.
        /// </summary>
        public void Init(StateManager stateManager, Dictionary<string, object> param, List<SpawnCitizenParameter> citizensFallen = null)
        {
            _stateManager = stateManager;
            _coroutinesCount = 0;
            if (param.ContainsKey("UiBuilderView"))
            {
                _builderView = param["UiBuilderView"] as UiBuilderView;
            }
            if (param.ContainsKey("FieldView"))
            {
                _fieldView = param["FieldView"] as FieldView;
            }
            BuildTarget = null;
            // DestPoints must exist before RefreshBuildingTarget, because setting a target clears
            // and refills it.
            DestPoints = new List<UnityEngine.Vector3>();
            JobPlaces = new Dictionary<string, Dictionary<Transform, bool>>();
            TownhallBuildingView = null;

            GameCamera = stateManager.Display.GameCamera;

            // Only the builder view can yield a target here; with several buildings under
            // construction, the last one visited becomes the target.
            RefreshBuildingTarget();

            CitizensListsDictionary = new Dictionary<CitizenType, List<CitizenController>>
            {
                {CitizenType.Civilian, new List<CitizenController>()},
                {CitizenType.Guard, new List<CitizenController>()},
                {CitizenType.Hero0, new List<CitizenController>()},
                {CitizenType.Hero1, new List<CitizenController>()},
                {CitizenType.Hero2, new List<CitizenController>()},
                {CitizenType.Hero3, new List<CitizenController>()},
                {CitizenType.Hero4, new List<CitizenController>()},
                {CitizenType.Hero5, new List<CitizenController>()},
                {CitizenType.Builder, new List<CitizenController>()},
            };

            // Init returns at once; OnFinishInited signals when setup is complete.
            StartCoroutine(InitializeResources(citizensFallen));
        }

        /// <summary>
        /// Creates CrabsMax crabs, zero on old devices; a failed instantiation adds a null entry to
        /// AllCrabs.
        /// </summary>
        private void CreateCrabs()
        {
            for (var i = 0; i < CrabsMax; i++)
            {
                AllCrabs.Add(CreateCrab(i));
            }
        }

        /// <summary>
        /// The number of chickens equals the collect_food gap (Maximum minus Amount) minus
        /// _chickensLastCount, capped at ChickensMax. For example, Maximum 10, Amount 7 and last
        /// count 0 give 3 chickens, while a gap of 6 is capped to 4; zero or less spawns none.
        /// </summary>
        private void CreateChickens(bool fromChickenCoop = false)
        {
            var collect_food = _stateManager.Player.ExpiringResources["collect_food"];
            var food = collect_food.Maximum - collect_food.Amount;
            food -= _chickensLastCount;
            if (food <= 0)
                return;
            if (food > ChickensMax)
                food = ChickensMax;
            for (var i = 0; i < food; i++)
            {
                AllChikens.Add(CreateChicken(i, fromChickenCoop));
            }
        }

        /// <summary>
        /// Starts the townhall door animation, computes how many of each type are missing, spawns
        /// the falling citizens first and then the rest. Every spawn is a staggered coroutine, so
        /// the lists grow only later through OnLoadCitizen.
        /// </summary>
        private void CreateCitizens()
        {
            // True only in the field view, where it is passed as the isEnemy argument of civilian
            // and guard spawns.
            var refreshBusyCells = _fieldView != null;

            if (TownhallBuildingView != null)
            {
                // The door opens only when a townhall view was found in an earlier refresh.
                StartCoroutine(OpenDoor());
            }

            GetCountOfNeedCitizens();

            if (_spawnCitizensParameters != null)
            {
                foreach (var spawnCitizenParameter in _spawnCitizensParameters)
                {
                    for (var i = 0; i < spawnCitizenParameter.AirCount; i++)
                    {
                        // The name id is read from the current list count, which does not change
                        // until the coroutines finish, so citizens started in one call can share a
                        // name.
                        StartCoroutine(CreateNewCitizen(CitizensListsDictionary[spawnCitizenParameter.CitizenType].Count, spawnCitizenParameter.CitizenType, OnLoadCitizen, refreshBusyCells, true));
                    }

                    // Falling citizens count toward the target: a civilian target of 5 with
                    // AirCount 2 leaves 3 normal spawns below.
                    switch (spawnCitizenParameter.CitizenType)
                    {
                        case CitizenType.Civilian:
                            _citizensToAdd -= spawnCitizenParameter.AirCount;
                            break;
                        case CitizenType.Guard:
                            _guardsToAdd -= spawnCitizenParameter.AirCount;
                            break;
                        case CitizenType.Hero0:
                            _toAddHeroes0 -= spawnCitizenParameter.AirCount;
                            break;
                        case CitizenType.Hero1:
                            _toAddHeroes1 -= spawnCitizenParameter.AirCount;
                            break;
                        case CitizenType.Hero2:
                            _toAddHeroes2 -= spawnCitizenParameter.AirCount;
                            break;
                        case CitizenType.Hero3:
                            _toAddHeroes3 -= spawnCitizenParameter.AirCount;
                            break;
                        case CitizenType.Hero4:
                            _toAddHeroes4 -= spawnCitizenParameter.AirCount;
                            break;
                        case CitizenType.Hero5:
                            _toAddHeroes5 -= spawnCitizenParameter.AirCount;
                            break;
                        case CitizenType.Builder:
                            _buildersToAdd -= spawnCitizenParameter.AirCount;
                            break;
                    }
                }
            }

            // A negative count from GetCountOfNeedCitizens skips the loop.
            for (var i = 0; i < _citizensToAdd; i++)
            {
                StartCoroutine(CreateNewCitizen(CitizensListsDictionary[CitizenType.Civilian].Count, CitizenType.Civilian, OnLoadCitizen, refreshBusyCells));
            }

            for (var i = 0; i < _guardsToAdd; i++)
            {
                StartCoroutine(CreateNewCitizen(CitizensListsDictionary[CitizenType.Guard].Count, CitizenType.Guard, OnLoadCitizen, refreshBusyCells));
            }

            // Heroes and builders are named by loop index and never receive the field-view flag.
            for (var i = 0; i < _toAddHeroes0; i++)
            {
                StartCoroutine(CreateNewCitizen(i, CitizenType.Hero0, OnLoadCitizen, false));
            }

            for (var i = 0; i < _toAddHeroes1; i++)
            {
                StartCoroutine(CreateNewCitizen(i, CitizenType.Hero1, OnLoadCitizen, false));
            }

            for (var i = 0; i < _toAddHeroes2; i++)
            {
                StartCoroutine(CreateNewCitizen(i, CitizenType.Hero2, OnLoadCitizen, false));
            }

            for (var i = 0; i < _toAddHeroes3; i++)
            {
                StartCoroutine(CreateNewCitizen(i, CitizenType.Hero3, OnLoadCitizen, false));
            }

            for (var i = 0; i < _toAddHeroes4; i++)
            {
                StartCoroutine(CreateNewCitizen(i, CitizenType.Hero4, OnLoadCitizen, false));
            }

            for (var i = 0; i < _toAddHeroes5; i++)
            {
                StartCoroutine(CreateNewCitizen(i, CitizenType.Hero5, OnLoadCitizen, false));
            }

            for (var i = 0; i < _buildersToAdd; i++)
            {
                StartCoroutine(CreateNewCitizen(i, CitizenType.Builder, OnLoadCitizen, false));
            }
        }

        /// <summary>
        /// Each target minus the citizens already in the lists. For example, 3 shelters, 1 per
        /// shelter, 3 initial and 4 existing civilians give 3 + 3 - 4 = 2. Citizens still being
        /// spawned are not counted, which is why Update only calls this path while no spawn
        /// coroutine is pending.
        /// </summary>
        private void GetCountOfNeedCitizens()
        {
            _citizensToAdd = CitizensPerShelter * _sheltersCells.Count - CitizensListsDictionary[CitizenType.Civilian].Count + _initCitizensCount;
            _guardsToAdd = GuardsPerShelter * _sheltersCells.Count - CitizensListsDictionary[CitizenType.Guard].Count;
            _buildersToAdd = _buildersMax - CitizensListsDictionary[CitizenType.Builder].Count;

            _toAddHeroes0 = _maxHero0 - CitizensListsDictionary[CitizenType.Hero0].Count;
            _toAddHeroes1 = _maxHero1 - CitizensListsDictionary[CitizenType.Hero1].Count;
            _toAddHeroes2 = _maxHero2 - CitizensListsDictionary[CitizenType.Hero2].Count;
            _toAddHeroes3 = _maxHero3 - CitizensListsDictionary[CitizenType.Hero3].Count;
            _toAddHeroes4 = _maxHero4 - CitizensListsDictionary[CitizenType.Hero4].Count;
            _toAddHeroes5 = _maxHero5 - CitizensListsDictionary[CitizenType.Hero5].Count;
        }

        /// <summary>
        /// Places a crab at a random x in -450 to 450 and a depth of 650 plus or minus 15. The
        /// navigation object uses (x, 0, 650 + z) under this transform, while the visible crab uses
        /// (x, 650 + z, 0), so the navigation depth becomes the visible vertical position. It
        /// returns null if either instantiation gives null.
        /// </summary>
        private CrabController CreateCrab(int nameId)
        {
            var x = UnityEngine.Random.Range(-450f, 450f);
            var z = UnityEngine.Random.Range(-15f, 15f);
            var crabNavPos = new Vector3(x, 0f, 650f + z);
            var crabNavGo = Instantiate(CrabNavPrefab, crabNavPos, Quaternion.identity) as GameObject;
            if (crabNavGo != null)
            {
                crabNavGo.transform.parent = transform;
                crabNavGo.transform.localPosition = crabNavPos;
                // Ids below 10 get a leading zero: id 3 gives "CrabNav_03", id 12 gives
                // "CrabNav_12".
                crabNavGo.name = "CrabNav_" + (nameId >= 10 ? nameId.ToString() : "0" + nameId);

                var crabPos = new Vector3(x, 650f + z, 0);
                // Requires the crab prefab loaded by InitializeResources.
                var crabGo = Instantiate(CitizensPrefabsDictionary[CitizenType.Crab], crabPos, Quaternion.identity) as GameObject;
                if (crabGo != null)
                {
                    crabGo.transform.parent = CitizensRoot.transform;
                    crabGo.transform.localScale = Vector3.one;
                    crabGo.name = "Crab_" + (nameId >= 10 ? nameId.ToString() : "0" + nameId);

                    var crabCont = crabGo.GetComponent<CrabController>();
                    crabCont.Init(crabNavGo, _stateManager, this);
                    return crabCont;
                }
            }
            return null;
        }

        /// <summary>
        /// With fromChickenCoop, the chicken starts 60 units below a random coop cell; otherwise it
        /// starts at a random x and a depth of 450 plus or minus 15. As with crabs, the visible
        /// position reuses the navigation depth as its y, and the two-argument Vector3 sets z to 0.
        /// </summary>
        private ChickenController CreateChicken(int nameId, bool fromChickenCoop)
        {
            var x = UnityEngine.Random.Range(-450f, 450f);
            var z = UnityEngine.Random.Range(-15f, 15f);
            Vector3 centerPos;
            if (fromChickenCoop)
            {
                // Needs at least one coop cell; Update checks Any() before calling with true.
                centerPos = CellToVector3(_chickenCoopsCells[UnityEngine.Random.Range(0, _chickenCoopsCells.Count)]);
                centerPos.z -= 60f;
            }
            else
            {
                centerPos = new Vector3(x, 0f, 450f + z);
            }

            var navPos = centerPos;
            var chickenNavGo = Instantiate(ChickenNavPrefab, navPos, Quaternion.identity) as GameObject;
            if (chickenNavGo != null)
            {
                chickenNavGo.transform.parent = transform;
                chickenNavGo.transform.localPosition = centerPos;
                chickenNavGo.name = "ChickenNav_" + (nameId >= 10 ? nameId.ToString() : "0" + nameId);

                var pos = !fromChickenCoop ? new Vector3(x, 450f + z, 0f) : new Vector3(centerPos.x, centerPos.z);
                var chickenGo = Instantiate(CitizensPrefabsDictionary[CitizenType.Chicken], pos, Quaternion.identity) as GameObject;
                if (chickenGo != null)
                {
                    chickenGo.transform.parent = CitizensRoot.transform;
                    chickenGo.transform.localScale = Vector3.one;
                    chickenGo.name = "Chicken_" + (nameId >= 10 ? nameId.ToString() : "0" + nameId);

                    var chickenCont = chickenGo.GetComponent<ChickenController>();
                    chickenCont.Init(chickenNavGo, _stateManager, this);
                    return chickenCont;
                }
            }
            return null;
        }

        /// <summary>
        /// Raises the pending count, waits a random 0.5 to 4 seconds so spawns are staggered, then
        /// creates the navigation and visible objects, names the citizen by its controller type,
        /// calls Init and passes the controller to the callback. If either instantiation gives
        /// null, the callback is not called and the pending count is not lowered.
        /// </summary>
        private IEnumerator CreateNewCitizen(int nameId, CitizenType citizenType, Action<CitizenController> callback, bool isEnemy = false, bool isFalling = false)
        {
            _coroutinesCount++;
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 4f));
            // The spawn position is chosen after the wait, so it reflects the townhall and busy
            // cells at that moment.
            var spawnPos = SetCitizenSpawnPosition(isFalling);

            var citizenNavGo = Instantiate(CitizenNavPrefab, spawnPos, Quaternion.identity) as GameObject;
            if (citizenNavGo != null)
            {
                citizenNavGo.transform.parent = transform;
                citizenNavGo.transform.localPosition = spawnPos;
                citizenNavGo.name = "CitizenNav_" + (nameId >= 10 ? nameId.ToString() : "0" + nameId);

                // View-plane counterpart of the default navigation spawn (830, 0, -300), with
                // depth moved to y.
                var citizenPosition = new Vector3(830f, -300f, 0f);
                var citizenGo = Instantiate(CitizensPrefabsDictionary[citizenType], citizenPosition, Quaternion.identity) as GameObject;
                if (citizenGo != null)
                {
                    citizenGo.transform.parent = CitizensRoot.transform;
                    citizenGo.transform.localScale = Vector3.one;

                    // In the builder view the collider's depth is set to zero.
                    if (_builderView)
                    {
                        var citizenCollider = citizenGo.GetComponent<BoxCollider>();
                        var citizenColliderSize = citizenCollider.size;
                        citizenColliderSize.z = 0f;
                        citizenCollider.size = citizenColliderSize;
                    }

                    var citizenContr = citizenGo.GetComponent<CitizenController>();
                    // Later checks override earlier ones, so a controller that passes several is
                    // tests takes the last matching prefix.
                    var citizenName = "Citizen_";
                    if (citizenContr is GuardController)
                    {
                        citizenName = "Guard_";
                    }
                    if (citizenContr is MageIceController)
                    {
                        citizenName = "MageIce_";
                    }
                    if (citizenContr is EngineerController)
                    {
                        citizenName = "Engineer_";
                    }
                    if (citizenContr is CitizenDoterController)
                    {
                        citizenName = "Doter_";
                    }
                    if (citizenContr is CitizenDruidaeController)
                    {
                        citizenName = "Druidae_";
                    }
                    if (citizenContr is CitizenHealController)
                    {
                        citizenName = "Heal_";
                    }
                    if (citizenContr is CitizenKnightController)
                    {
                        citizenName = "Knight_";
                    }
                    if (citizenContr is CitizenNinjaController)
                    {
                        citizenName = "Ninja_";
                    }
                    if (citizenContr is CitizenBuilderController)
                    {
                        citizenName = "Builder_";
                    }
                    citizenGo.name = citizenName + (nameId >= 10 ? nameId.ToString() : "0" + nameId);
                    // The controller receives the navigation object, the state manager, this
                    // manager and both flags before it is added to any list.
                    citizenContr.Init(citizenNavGo, _stateManager, this, isEnemy, isFalling);
                    callback(citizenContr);
                }
            }
        }

        /// <summary>
        /// Lowers the pending count and files the citizen by its exact runtime type, so a
        /// controller type missing from this chain is counted as loaded but lands in no list. The
        /// mapping is Knight to Hero0, Heal to Hero1, Ninja to Hero2, Druidae to Hero3, Doter to
        /// Hero4 and MageIce to Hero5.
        /// </summary>
        private void OnLoadCitizen(CitizenController citizen)
        {
            _coroutinesCount--;
            if (citizen != null)
            {
                if (citizen.GetType() == typeof(CitizenController))
                {
                    CitizensListsDictionary[CitizenType.Civilian].Add(citizen);
                }
                else if (citizen.GetType() == typeof(GuardController))
                {
                    CitizensListsDictionary[CitizenType.Guard].Add(citizen);
                }
                else if (citizen.GetType() == typeof(CitizenBuilderController))
                {
                    CitizensListsDictionary[CitizenType.Builder].Add(citizen);
                }
                else if (citizen.GetType() == typeof(CitizenKnightController))
                {
                    CitizensListsDictionary[CitizenType.Hero0].Add(citizen);
                }
                else if (citizen.GetType() == typeof(CitizenHealController))
                {
                    CitizensListsDictionary[CitizenType.Hero1].Add(citizen);
                }
                else if (citizen.GetType() == typeof(CitizenNinjaController))
                {
                    CitizensListsDictionary[CitizenType.Hero2].Add(citizen);
                }
                else if (citizen.GetType() == typeof(CitizenDruidaeController))
                {
                    CitizensListsDictionary[CitizenType.Hero3].Add(citizen);
                }
                else if (citizen.GetType() == typeof(CitizenDoterController))
                {
                    CitizensListsDictionary[CitizenType.Hero4].Add(citizen);
                }
                else if (citizen.GetType() == typeof(MageIceController))
                {
                    CitizensListsDictionary[CitizenType.Hero5].Add(citizen);
                }
            }
        }

        /// <summary>
        /// Without a townhall, citizens appear at (830, 0, -300); with one, they appear 70 right of
        /// and 60 below its cell centre. For falling citizens, a free cell is picked instead and y
        /// is forced to 0.
        /// </summary>
        public UnityEngine.Vector3 SetCitizenSpawnPosition(bool isFalling)
        {
            var spawnPos = new Vector3(830f, 0f, -300f);
            if (_townhallCell >= 0)
            {
                spawnPos = CellToVector3(_townhallCell);
                spawnPos.x += 70f;
                spawnPos.z -= 60f;
                if (isFalling)
                {
                    var freeCells = GetFreeCells();
                    if (freeCells.Count > 0)
                    {
                        // The random value is an index into the free-cell list: with int arguments
                        // Random.Range excludes the upper bound, so it picks one of four entries,
                        // at positions townhall + Width - 1 through townhall + Width + 2.
                        var cell = freeCells[UnityEngine.Random.Range(_townhallCell + Match3Map.Width - 1, _townhallCell + Match3Map.Width + 3)];
                        var vec = CellToVector3(cell);
                        return new Vector3(vec.x, 0f, vec.z);
                    }
                    return spawnPos;
                }
                return spawnPos;
            }
            return spawnPos;
        }

        /// <summary>
        /// GetComponentsInChildren includes the root transform itself, so it is removed to leave
        /// only the job points. Two roots with the same name share one key, and the later one
        /// replaces the earlier.
        /// </summary>
        private void InitJobPlaces()
        {
            var jpContainers = GameObject.FindGameObjectsWithTag("JobPointsRoot");

            foreach (var jpContainer in jpContainers)
            {
                var placeinfos = new List<Transform>(jpContainer.GetComponentsInChildren<Transform>());
                placeinfos.Remove(jpContainer.transform);

                JobPlaces[jpContainer.name] = new Dictionary<Transform, bool>();
                foreach (var placeinfo in placeinfos)
                {
                    JobPlaces[jpContainer.name][placeinfo] = false;
                }
            }
        }

        /// <summary>
        /// The building carried by the event becomes the build target, which also refreshes all
        /// builder cells and destination points.
        /// </summary>
        private void OnBuildingUpgradeStarted(global::assets.framework.core.events.CoreParams cp, global::assets.framework.core.events.IModelParams param)
        {
            SetBuildingTarget(cp.stack.GetSelf<Building>());
        }

        /// <summary>
        /// Clearing the target recomputes shelters and lets Update reset BuildersNeeded.
        /// </summary>
        private void OnBuildingUpgradeCompleted(global::assets.framework.core.events.CoreParams cp, global::assets.framework.core.events.IModelParams param)
        {
            SetBuildingTarget(null);
        }

        /// <summary>
        /// Every building that is under construction is set in turn, so the last one visited stays
        /// as the target, and each call refreshes the builder cells again.
        /// </summary>
        private void RefreshBuildingTarget()
        {
            if (_builderView != null)
            {
                var buildings = _builderView.Buildings.Keys;
                foreach (var building in buildings)
                {
                    if (building.CheckIsUnderConstruction())
                    {
                        SetBuildingTarget(building);
                    }
                }
            }
        }

        /// <summary>
        /// Field view only: each cell holding an element becomes a busy cell and gets a cell
        /// obstacle. Shelters are buildings whose model id contains "house" or "townhall" as a
        /// substring, which is looser than the exact match used in the builder view.
        /// </summary>
        private void RefreshPlacedBuildings()
        {
            var cells = _fieldView.Model.GetAllCells();
            var buildingViews = _fieldView.GetAllBuildingViews();

            var busyCells = new List<int>();
            foreach (var cell in cells)
            {
                if (cell.Element != null)
                {
                    busyCells.Add(cell.Id);
                }
            }

            // Busy cells go in as the second argument with no building cells; if the field is
            // empty, nothing changes because RefreshBusyCells returns early.
            RefreshBusyCells(busyCells, new List<int>());

            _sheltersCells.Clear();
            foreach (var building in buildingViews)
            {
                if (building.Model.Id.Contains("house") || building.Model.Id.Contains("townhall"))
                {
                    _sheltersCells.Add(building.Model.Cell.Id);
                }
            }
        }

        /// <summary>
        /// Records the building that just went on air and refreshes without clearing it, so its
        /// cells are skipped by DetectBuildingType and get no obstacle; subscribers are told
        /// afterwards.
        /// </summary>
        private void RefreshBuildingsInBuilderOnAirStarted(UiBuildingView buildingView)
        {
            CurrentOnAirBuildingView = buildingView;
            RefreshBuildingsInBuilder(false);
            if (OnAirBuilding != null)
                OnAirBuilding();
        }

        /// <summary>
        /// Rebuilds shelters, coops, townhall, tavern and building cells from every builder cell
        /// plus the building being dragged, then recreates all obstacles. With includeOnAir true,
        /// the on-air view is forgotten first so its cells count again. Requires the builder view.
        /// </summary>
        public void RefreshBuildingsInBuilder(bool includeOnAir = true)
        {
            if (includeOnAir)
                CurrentOnAirBuildingView = null;

            List<UiBuilderCellView> cells = _builderView.Cells;

            _buildingCellsRefreshed = new List<int>();
            var busyCells = new List<int>();

            if (_chickenCoopsCells == null)
                _chickenCoopsCells = new List<int>();

            _sheltersCells.Clear();
            _chickenCoopsCells.Clear();
            // Reset so that a townhall or tavern that is gone is not kept from an earlier scan.
            _townhallCell = -1;
            _tavernCell = -1;

            foreach (UiBuilderCellView cell in cells)
            {
                if (cell.BuildingPlace == null)
                {
                    GameLogger.LogError("cell.BuildingPlace destroyed");
                    continue;
                }
                var buildingView = cell.BuildingPlace.GetComponentInChildren<UiBuildingView>();

                DetectBuildingType(buildingView);
            }

            //создаваемый сейчас билдинг тоже обрабатываем
            var dragObject = _builderView.DragObjectPlace.GetComponentInChildren<UiBuildingView>();
            DetectBuildingType(dragObject);

            // Building cells go in with an empty busy list, so the busy cells are cleared whenever
            // any building cell exists; with no building cells, the early return keeps the
            // previous obstacles.
            RefreshBusyCells(_buildingCellsRefreshed, busyCells);
        }

        /// <summary>
        /// Skips null and the on-air view. Houses and townhalls count as shelters; a townhall also
        /// sets the townhall cell and view, a coop adds a coop cell and a tavern sets the tavern
        /// cell, with the last match winning when several exist. Every building cell is appended,
        /// so cells seen twice appear twice.
        /// </summary>
        private void DetectBuildingType(UiBuildingView buildingView)
        {
            if (buildingView == null || buildingView == CurrentOnAirBuildingView)
                return;
            if (buildingView.BuildingTemplate.Id == "house" ||
                buildingView.BuildingTemplate.Id == "townhall")
            {
                _sheltersCells.Add(buildingView.CurrentCellId);
                if (buildingView.BuildingTemplate.Id == "townhall")
                {
                    _townhallCell = buildingView.CurrentCellId;
                    TownhallBuildingView = buildingView;
                }
            }

            if (buildingView.BuildingTemplate.Id == "chicken_coop")
            {
                _chickenCoopsCells.Add(buildingView.CurrentCellId);
            }
            if (buildingView.BuildingTemplate.Id == "heroes_tavern")
            {
                _tavernCell = buildingView.CurrentCellId;
            }
            if (buildingView.Building != null && buildingView.Building.Cells != null)
            {
                foreach (var cell in buildingView.Building.Cells)
                {
                    _buildingCellsRefreshed.Add(cell);
                }
            }
        }

        /// <summary>
        /// Recomputes only the shelter list, by exact template ids, in the builder view;
        /// SetBuildingTarget calls it when the target is cleared.
        /// </summary>
        private void RefreshShelterCells()
        {
            if (_builderView != null)
            {
                _sheltersCells.Clear();
                List<UiBuilderCellView> cells = _builderView.Cells;

                foreach (UiBuilderCellView cell in cells)
                {
                    var uiBuildingView = cell.BuildingPlace.GetComponentInChildren<UiBuildingView>();
                    if (uiBuildingView != null)
                    {
                        if (uiBuildingView.BuildingTemplate.Id == "house" ||
                            uiBuildingView.BuildingTemplate.Id == "townhall")
                        {
                            _sheltersCells.Add(uiBuildingView.CurrentCellId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the given cells against the stored ones: any new cell resets the timer and
        /// stores a copy, otherwise the frame time is added. Only additions count as change, so
        /// stored {10, 11} followed by {11} keeps the timer running.
        /// </summary>
        public void UpdateFloatingInfo(List<int> cells)
        {
            var isNeedToUpdate = false;
            foreach (var c in cells)
            {
                if (!_floatingBuildingCells.Contains(c))
                {
                    isNeedToUpdate = true;
                }
            }

            if (isNeedToUpdate)
            {
                _floatTime = 0f;
                _floatingBuildingCells = new List<int>(cells);
            }
            else
            {
                _floatTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Field view: one cell per building whose model BaseElement equals the id. Builder view:
        /// all cells of matching buildings that have cells, are not on air and are not under
        /// construction. When both views are set, both contribute.
        /// </summary>
        public List<int> GetBuildingCells(string buildingId)
        {
            var cells = new List<int>();

            if (_fieldView != null)
            {
                var buildings = _fieldView.GetAllBuildingViews();
                foreach (var viewBuilding in buildings)
                {
                    if (viewBuilding.Model.BaseElement == buildingId)
                    {
                        cells.Add(viewBuilding.Model.Cell.Id);
                    }
                }
            }

            if (_builderView != null)
            {
                foreach (var bv in _builderView.Buildings)
                {
                    if (bv.Value.BuildingTemplate.Id == buildingId && bv.Key.Cells.Count > 0 && bv.Value != CurrentOnAirBuildingView && !bv.Key.CheckIsUnderConstruction())
                    {
                        foreach (var cell in bv.Key.Cells)
                        {
                            cells.Add(cell);
                        }
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Stops Update through the pause flag, then hides every citizen and chicken and disables
        /// their navigation agents; crabs are not touched.
        /// </summary>
        public void PauseAndHide()
        {
            _isPaused = true;

            foreach (var listCitizen in CitizensListsDictionary.Values)
            {
                foreach (var citizen in listCitizen)
                {
                    if (citizen != null)
                    {
                        citizen.Hidden = true;
                        citizen.NavAgent.enabled = false;
                        // Citizens use the state "hide" and chickens use "Hide".
                        citizen.SetAnimationState("hide");
                    }
                }
            }
            for (var i = 0; i < AllChikens.Count; i++)
            {
                if (AllChikens[i] != null)
                {
                    AllChikens[i].Hidden = true;
                    AllChikens[i].NavAgent.enabled = false;
                    AllChikens[i].SetAnimationState("Hide");
                }
            }
        }

        /// <summary>
        /// Dead characters run their after-death handling; living ones get their agents back, drop
        /// their current job and become visible. The pause flag is cleared last, so Update stays
        /// off until everything is restored.
        /// </summary>
        public void ResumeAndShow()
        {
            foreach (var listCitizen in CitizensListsDictionary.Values)
            {
                for (var i = 0; i < listCitizen.Count; i++)
                {
                    if (listCitizen[i] != null)
                    {
                        if (listCitizen[i].IsDead)
                        {
                            listCitizen[i].AfterDeath();
                        }
                        else
                        {
                            listCitizen[i].NavAgent.enabled = true;
                            if (listCitizen[i].CurrentJob != null)
                                listCitizen[i].CurrentJob.ManualFinish();
                            listCitizen[i].Hidden = false;
                        }
                    }
                }
            }
            for (var i = 0; i < AllChikens.Count; i++)
            {
                if (AllChikens[i] != null)
                {
                    if (AllChikens[i].IsDead)
                    {
                        AllChikens[i].AfterDeath();
                    }
                    else
                    {
                        AllChikens[i].NavAgent.enabled = true;
                        AllChikens[i].SetAnimationState("Hide");
                        AllChikens[i].Hidden = false;
                    }
                }
            }

            _isPaused = false;
        }

        /// <summary>
        /// Only civilians react: each current job is finished and replaced with a
        /// "panic_run_to_home" job with a zero target and the "hide" state.
        /// </summary>
        public void RunToShelters()
        {
            for (var i = 0; i < CitizensListsDictionary[CitizenType.Civilian].Count; i++)
            {
                if (CitizensListsDictionary[CitizenType.Civilian][i] != null)
                {
                    if (CitizensListsDictionary[CitizenType.Civilian][i].CurrentJob != null)
                        CitizensListsDictionary[CitizenType.Civilian][i].CurrentJob.ManualFinish();
                    CitizensListsDictionary[CitizenType.Civilian][i].CurrentJob = new CitizenJob(CitizensListsDictionary[CitizenType.Civilian][i]);
                    CitizensListsDictionary[CitizenType.Civilian][i].CurrentJob.Init(_stateManager.Views.CitizensView, "panic_run_to_home", Vector3.zero, "hide");
                }
            }
        }

        /// <summary>
        /// Column is cellId % Width and row is cellId / Width; x = 140 × (column - 3.5) and z = 140
        /// × (4 - row). For example, cell 0 gives (-490, 0, 560). The old obstacle on the cell is
        /// removed only after the new one exists, so a failed instantiation leaves the old one in
        /// place.
        /// </summary>
        public void AddObstacle(int cellId, GameObject obstaclePrefab)
        {
            int hPos = cellId % Match3Map.Width;
            int vPos = cellId / Match3Map.Width;

            float xPos = 140 * (hPos - 4 + 0.5f);
            float zPos = 140 * (-vPos + 4);

            var obstacleObj = Instantiate(obstaclePrefab);
            if (obstacleObj != null)
            {
                obstacleObj.transform.parent = transform;
                obstacleObj.transform.localPosition = new Vector3(xPos, 0f, zPos);

                RemoveObstacle(cellId);

                _obstacles[cellId] = obstacleObj;
            }
        }

        /// <summary>
        /// Does nothing for a cell without an obstacle.
        /// </summary>
        private void RemoveObstacle(int cellId)
        {
            if (_obstacles.ContainsKey(cellId))
            {
                Destroy(_obstacles[cellId]);
                _obstacles.Remove(cellId);
            }
        }

        /// <summary>
        /// Resets the float timer, kills characters standing on the new cells (chickens in those
        /// cells die inside GetCharactersInCells), rebuilds all builder data and then adds
        /// obstacles for this building. A townhall or tavern gets one townhall obstacle on its
        /// first cell; other buildings get one per cell. Requires the builder view.
        /// </summary>
        public void BuildingPlaced(Building building, List<int> buildingCells)
        {
            _floatTime = 0f;

            //при постройке, уничтожаем сидящих на ней персонажей и их работу
            var charactersInCells = GetCharactersInCells(buildingCells);
            foreach (var characterController in charactersInCells)
            {
                characterController.SetState(CitizenAction.Die, Vector3.zero);
            }

            // This refresh recreates every obstacle, so the obstacles added below for this
            // building are laid on top of the new set.
            RefreshBuildingsInBuilder();

            if (!_builderView.Buildings.ContainsKey(building))
            {
                foreach (var cell in buildingCells)
                {
                    AddObstacle(cell, BuildingObstacleNavPrefab);
                }
                GameLogger.LogError("Building key not found:CityManager->BuildPlaced");
            }
            else if (_builderView.Buildings[building].BuildingTemplate.Id == "townhall")
            {
                // The previous obstacle is removed only for a cell above 0; a townhall on cell 0
                // keeps its obstacle, which the new AddObstacle replaces only if the cell is the
                // same.
                if (_townhallCell > 0)
                {
                    RemoveObstacle(_townhallCell);
                }
                _townhallCell = buildingCells[0];
                AddObstacle(_townhallCell, TownhallObstacleNavPrefab);
            }
            else if (_builderView.Buildings[building].BuildingTemplate.Id == "heroes_tavern")
            {
                if (_tavernCell > 0)
                {
                    RemoveObstacle(_tavernCell);
                }
                _tavernCell = buildingCells[0];
                AddObstacle(_tavernCell, TownhallObstacleNavPrefab);
            }
            else
            {
                foreach (var cell in buildingCells)
                {
                    AddObstacle(cell, BuildingObstacleNavPrefab);
                }
            }
        }

        /// <summary>
        /// Same as BuildingPlaced but without the full builder refresh, so only the obstacles for
        /// this building change and the shelter and cell lists stay as they were.
        /// </summary>
        public void BuildingPlacedManually(Building building, List<int> buildingCells)
        {
            _floatTime = 0f;

            //при постройке, уничтожаем сидящих на ней персонажей и их работу
            var charactersInCells = GetCharactersInCells(buildingCells);
            foreach (var characterController in charactersInCells)
            {
                characterController.SetState(CitizenAction.Die, Vector3.zero);
            }

            if (!_builderView.Buildings.ContainsKey(building))
            {
                foreach (var cell in buildingCells)
                {
                    AddObstacle(cell, BuildingObstacleNavPrefab);
                }
                GameLogger.LogError("Building key not found:CityManager->BuildPlaced");
            }
            else if (_builderView.Buildings[building].BuildingTemplate.Id == "townhall")
            {
                if (_townhallCell > 0)
                {
                    RemoveObstacle(_townhallCell);
                }
                _townhallCell = buildingCells[0];
                AddObstacle(_townhallCell, TownhallObstacleNavPrefab);
            }
            else if (_builderView.Buildings[building].BuildingTemplate.Id == "heroes_tavern")
            {
                if (_tavernCell > 0)
                {
                    RemoveObstacle(_tavernCell);
                }
                _tavernCell = buildingCells[0];
                AddObstacle(_tavernCell, TownhallObstacleNavPrefab);
            }
            else
            {
                foreach (var cell in buildingCells)
                {
                    AddObstacle(cell, BuildingObstacleNavPrefab);
                }
            }
        }

        /// <summary>
        /// Every call refreshes the builder cells. A null target recomputes shelters and stops; any
        /// other target gets fresh destination points and asks for 5 builders.
        /// </summary>
        public void SetBuildingTarget(Building building)
        {
            BuildTarget = building;
            RefreshBuildingsInBuilder();
            if (BuildTarget == null)
            {
                RefreshShelterCells();
                return;
            }

            CalculateEndPointsToTarget();
            BuildersNeeded = 5;
        }

        /// <summary>
        /// Destroys every obstacle object and empties the map.
        /// </summary>
        private void CleanNavMesh()
        {
            foreach (var obstacle in _obstacles)
            {
                Destroy(obstacle.Value);
            }

            _obstacles.Clear();
        }

        /// <summary>
        /// Copies both lists into the stored ones and rebuilds all obstacles. Two empty lists leave
        /// the stored cells and obstacles unchanged.
        /// </summary>
        public void RefreshBusyCells(List<int> buildingCells, List<int> busyCells)
        {
            if (buildingCells.Count == 0 && busyCells.Count == 0)
                return;

            _busyCells.Clear();
            _buildingCells.Clear();

            foreach (var cell in busyCells)
            {
                _busyCells.Add(cell);
            }

            //получаем здания
            foreach (var cell in buildingCells)
            {
                _buildingCells.Add(cell);
            }

            RefreshBusyCells();
        }

        /// <summary>
        /// Clears all obstacles and adds them in order: busy cells, building cells, then townhall
        /// and tavern. A later AddObstacle on the same cell replaces the earlier one, so a townhall
        /// cell that is also in the building list ends up with the townhall obstacle.
        /// </summary>
        public void RefreshBusyCells()
        {
            CleanNavMesh();

            foreach (var cell in _busyCells)
            {
                AddObstacle(cell, CellObstacleNavPrefab);
            }
            foreach (var cell in _buildingCells)
            {
                AddObstacle(cell, BuildingObstacleNavPrefab);
            }

            if (_townhallCell >= 0)
            {
                AddObstacle(_townhallCell, TownhallObstacleNavPrefab);
            }

            if (_tavernCell >= 0)
            {
                AddObstacle(_tavernCell, TownhallObstacleNavPrefab);
            }
        }

        /// <summary>
        /// Collects citizens of every type standing in any of the cells, and kills chickens found
        /// there on the spot. A citizen in two listed cells, or a cell listed twice, appears more
        /// than once.
        /// </summary>
        private IEnumerable<CitizenController> GetCharactersInCells(IEnumerable<int> cells)
        {
            var charactersInCells = new List<CitizenController>();
            foreach (var cell in cells)
            {
                // Positions are compared in the navigation plane, using the agent's local position
                // against the cell centre.
                var position = CellToVector3(cell);

                foreach (var citizenController in CitizensListsDictionary.Values)
                {
                    foreach (var citizen in citizenController)
                    {
                        if (citizen != null && IsCharacterInCell(citizen.CachedAgentTransform.localPosition, position))
                        {
                            charactersInCells.Add(citizen);
                        }
                    }
                }
                foreach (var chicken in AllChikens)
                {
                    if (chicken != null && IsCharacterInCell(chicken.CachedAgentTransform.localPosition, position))
                    {
                        chicken.Die();
                    }
                }
            }

            return charactersInCells;
        }

        /// <summary>
        /// Same search as GetCharactersInCells but without touching chickens.
        /// </summary>
        private IEnumerable<CitizenController> GetCitizensInCells(IEnumerable<int> cells)
        {
            var charactersInCells = new List<CitizenController>();
            foreach (var cell in cells)
            {
                var position = CellToVector3(cell);

                foreach (var citizenController in CitizensListsDictionary.Values)
                {
                    foreach (var citizen in citizenController)
                    {
                        if (citizen != null && IsCharacterInCell(citizen.CachedAgentTransform.localPosition, position))
                        {
                            charactersInCells.Add(citizen);
                        }
                    }
                }
            }

            return charactersInCells;
        }

        /// <summary>
        /// A point counts only when strictly inside the square of one cell size around the centre,
        /// so a point exactly on an edge belongs to no cell; y is ignored.
        /// </summary>
        private bool IsCharacterInCell(Vector3 characterPos, Vector3 cellPos)
        {
            const float halfCell = StateManager.FieldCellSize / 2f;

            return characterPos.x < cellPos.x + halfCell &&
                characterPos.x > cellPos.x - halfCell &&
                characterPos.z < cellPos.z + halfCell &&
                characterPos.z > cellPos.z - halfCell;
        }

        /// <summary>
        /// Uses the first cell of the target with the same 140-unit formula as AddObstacle. Five
        /// passes each add one point on the right edge and one on the left edge, with depth from
        /// half a cell below to 35 above the centre, and one point on the lower edge at a random x,
        /// giving 15 points.
        /// </summary>
        private void CalculateEndPointsToTarget()
        {
            if (BuildTarget == null)
                return;

            var hPos = BuildTarget.Cells[0] % Match3Map.Width;
            var vPos = BuildTarget.Cells[0] / Match3Map.Width;

            var xPos = 140 * (hPos - 4 + 0.5f);
            var zPos = 140 * (-vPos + 4);

            DestPointsCenter = new UnityEngine.Vector3(xPos, 0, zPos);

            DestPoints.Clear();
            for (int i = 0; i < 5; i++)
            {
                DestPoints.Add(new UnityEngine.Vector3(xPos + StateManager.FieldCellSize / 2, 0, zPos + UnityEngine.Random.Range(-StateManager.FieldCellSize / 2f, 35f)));
                DestPoints.Add(new UnityEngine.Vector3(xPos - StateManager.FieldCellSize / 2, 0, zPos + UnityEngine.Random.Range(-StateManager.FieldCellSize / 2f, 35f)));
                DestPoints.Add(new UnityEngine.Vector3(xPos + UnityEngine.Random.Range(-StateManager.FieldCellSize / 2f, StateManager.FieldCellSize / 2f), 0, zPos - StateManager.FieldCellSize / 2));
            }
        }

        /// <summary>
        /// With cell size S, cell 0 maps to (-3.5S, 0, 4S), and each step in column adds S to x
        /// while each row subtracts S from z.
        /// </summary>
        public UnityEngine.Vector3 CellToVector3(int cellId)
        {
            int hPos = cellId%Match3Map.Width;
            int vPos = cellId/Match3Map.Width;

            float xPos = StateManager.FieldCellSize*(hPos - 4 + 0.5f);
            float zPos = StateManager.FieldCellSize*(-vPos + 4);
            return new UnityEngine.Vector3(xPos, 0, zPos);
        }

        /// <summary>
        /// Same centre as CellToVector3, moved by up to half a cell minus 10 on each axis, so the
        /// point stays at least 10 units inside every edge.
        /// </summary>
        public UnityEngine.Vector3 CellToVector3RandomInside(int cellId)
        {
            int hPos = cellId % Match3Map.Width;
            int vPos = cellId / Match3Map.Width;

            const float p = StateManager.FieldCellSize / 2 - 10f;

            float xPos = StateManager.FieldCellSize * (hPos - 4 + 0.5f) + UnityEngine.Random.Range(-p, p);
            float zPos = StateManager.FieldCellSize * (-vPos + 4) + UnityEngine.Random.Range(-p, p);
            return new UnityEngine.Vector3(xPos, 0, zPos);
        }

        /// <summary>
        /// Looks at the cell one row after the townhall and the cell after it. If both are free of
        /// buildings, one is picked: Random.Range(0, 100) gives 0 to 99, so 51 of 100 values pick
        /// the second. If both are busy, the result is the townhall centre shifted by (70, 0, -70),
        /// then 80 to 139 units left or right and -20 to 19 in depth.
        /// </summary>
        public UnityEngine.Vector3 GetFreePlaceNearTownhall()
        {
            var upPlace = _townhallCell + Match3Map.Width;

            var busyUpLeft = _buildingCells.Contains(upPlace);
            var busyUpRight = _buildingCells.Contains(upPlace + 1);

            if (!busyUpLeft && !busyUpRight)
                return CellToVector3RandomInside(UnityEngine.Random.Range(0, 100) <= 50 ? upPlace + 1 : upPlace);
            if (!busyUpLeft)
                return CellToVector3RandomInside(upPlace);
            if (!busyUpRight)
                return CellToVector3RandomInside(upPlace + 1);
            var baseCellCenter = CellToVector3(_townhallCell);
            baseCellCenter += new Vector3(70f, 0, -70f);
            if (UnityEngine.Random.Range(0, 100) > 50)
                baseCellCenter.x += UnityEngine.Random.Range(80, 140);
            else
                baseCellCenter.x -= UnityEngine.Random.Range(80, 140);

            baseCellCenter.z += UnityEngine.Random.Range(-20, 20);

            return baseCellCenter;
        }

        /// <summary>
        /// The first cell's centre is shifted to its corner. The column comes from the x distance
        /// and the row from the corner's z against the vector's y plus 10, so the vector is read in
        /// the view plane.
        /// </summary>
        public int Vector3ToCell(Vector3 firstCellPos, Vector3 vector)
        {
            firstCellPos = new Vector3(firstCellPos.x - StateManager.FieldCellSize / 2, 0f, firstCellPos.z + StateManager.FieldCellSize / 2);
            var xPos = (int)(Math.Abs(firstCellPos.x - vector.x) / StateManager.FieldCellSize);
            var vPos = (int)(Math.Abs(firstCellPos.z - vector.y + 10) / StateManager.FieldCellSize);
            return vPos * (Match3Map.Height - 1) + xPos;
        }

        /// <summary>
        /// Picks a random free cell and a point at least 10 units inside it. With no free cell, the
        /// result has y between 4S and 5S and z of 0.
        /// </summary>
        public UnityEngine.Vector3 GetFreePosition()
        {
            var freeCells = GetFreeCells();

            if (freeCells.Count > 0)
            {
                var freeCell = freeCells[UnityEngine.Random.Range(0, freeCells.Count)];

                var vec = CellToVector3(freeCell);

                return new Vector3(UnityEngine.Random.Range(vec.x - StateManager.FieldCellSize / 2 + 10f, vec.x + StateManager.FieldCellSize / 2 - 10f), 0f,
                    UnityEngine.Random.Range(vec.z - StateManager.FieldCellSize / 2 + 10f, vec.z + StateManager.FieldCellSize / 2 - 10f));
            }
            return new Vector3(UnityEngine.Random.Range(-9 * StateManager.FieldCellSize / 2, 9 * StateManager.FieldCellSize / 2), UnityEngine.Random.Range(4 * StateManager.FieldCellSize, 5 * StateManager.FieldCellSize), 0f);
        }

        /// <summary>
        /// Ids 0 to 71 are checked; busy ids outside that range have no effect.
        /// </summary>
        private List<int> GetFreeCells()
        {
            var freeCells = new List<int>();
            for (var i = 0; i < 72; i++)
            {
                if (!_busyCells.Contains(i))
                {
                    freeCells.Add(i);
                }
            }
            return freeCells;
        }

        /// <summary>
        /// Advances each civilian by the given time through its own life simulation.
        /// </summary>
        private void SimulateCitizensLife(float time)
        {
            for (int i = 0; i < CitizensListsDictionary[CitizenType.Civilian].Count; i++)
            {
                if (CitizensListsDictionary[CitizenType.Civilian][i] != null)
                {
                    CitizensListsDictionary[CitizenType.Civilian][i].SimulateLife(time);
                }
            }
        }

        /// <summary>
        /// Takes civilians whose current job is walk, eat or drink and finds the first ordered pair
        /// less than 200 apart where the first is more than 50 units further along x. Both jobs end
        /// and become talk and listen jobs at meeting points; at most one pair starts per call.
        /// </summary>
        private void SpawnTalkEvent()
        {
            var allowedJobs = new List<string>
            {
                "walk",
                "eat",
                "drink",
            };

            var list = new List<CitizenController>();
            {
                foreach (var citizen in CitizensListsDictionary[CitizenType.Civilian])
                {
                    if (citizen != null && citizen.CurrentJob != null)
                    {
                        if (allowedJobs.Contains(citizen.CurrentJob.JobType))
                        {
                            list.Add(citizen);
                        }
                    }
                }
            }

            foreach (var c1 in list)
            {
                foreach (var c2 in list)
                {
                    if (c1 != c2)
                    {
                        // For example, c1 at x 300 and c2 at x 200: the difference is 100, halved
                        // to 50, and dir is 1, so talk goes to 300 - 50 + 25 = 275 and listen to
                        // 200 + 50 - 25 = 225.
                        var dif = c1.CurrentPosition - c2.CurrentPosition;
                        if (dif.magnitude < 200f)
                        {
                            if (dif.x > 50f)
                            {
                                var offset = new Vector3(25f, 0, 0);
                                var dir = c1.CurrentPosition.x < c2.CurrentPosition.x ? -1 : 1;

                                dif *= 0.5f;

                                c1.CurrentJob.ManualFinish();
                                c2.CurrentJob.ManualFinish();

                                c1.CurrentJob = new CitizenJob(c1);
                                c1.CurrentJob.Init(_stateManager.Views.CitizensView, "talk", c1.CurrentPosition - dif + offset * dir, string.Empty);

                                c2.CurrentJob = new CitizenJob(c2);
                                c2.CurrentJob.Init(_stateManager.Views.CitizensView, "listen", c2.CurrentPosition + dif + offset * (-dir), string.Empty);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finishes the current job of every character in every list, without assigning new ones.
        /// </summary>
        public void ClearJobs()
        {
            foreach (var list in CitizensListsDictionary.Values)
            {
                foreach (var citizen in list)
                {
                    if (citizen != null && citizen.CurrentJob != null)
                    {
                        citizen.CurrentJob.ManualFinish();
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the check for citizens under a moving building comes first,
        /// population top-ups run only while no spawn coroutine is pending, every citizen is
        /// stepped, and then the talk and crab timers run.
        /// </summary>
        private void Update()
        {
            if (_isPaused || !_isInitialized)
                return;

            CheckCitizensUnderBuilding();

            if (_sheltersCells.Count > 0 && _coroutinesCount == 0)
            {
                // After the first pass, falling citizens are never spawned again, so later top-ups
                // arrive normally.
                _spawnCitizensParameters = null;
                var needToCreate = false;

                // Any type below its target triggers one CreateCitizens call, which spawns the
                // missing count for every type, not only the one found short.
                if (CitizensListsDictionary[CitizenType.Civilian].Count < _sheltersCells.Count * CitizensPerShelter + _initCitizensCount)
                    needToCreate = true;
                if (CitizensListsDictionary[CitizenType.Guard].Count < _sheltersCells.Count * GuardsPerShelter)
                    needToCreate = true;
                if (CitizensListsDictionary[CitizenType.Hero0].Count < _maxHero0)
                    needToCreate = true;
                if (CitizensListsDictionary[CitizenType.Hero1].Count < _maxHero1)
                    needToCreate = true;
                if (CitizensListsDictionary[CitizenType.Hero2].Count < _maxHero2)
                    needToCreate = true;
                if (CitizensListsDictionary[CitizenType.Hero3].Count < _maxHero3)
                    needToCreate = true;
                if (CitizensListsDictionary[CitizenType.Hero4].Count < _maxHero4)
                    needToCreate = true;
                if (CitizensListsDictionary[CitizenType.Hero5].Count < _maxHero5)
                    needToCreate = true;

                if (needToCreate)
                    CreateCitizens();

                // For example, with a maximum of 4, 2 chickens and a last count of 4, the last
                // count becomes 2 and CreateChickens(true) subtracts 2 from the food gap.
                if (AllChikens.Count < ChickensMax && AllChikens.Count != _chickensLastCount && _chickenCoopsCells.Any())
                {
                    _chickensLastCount = AllChikens.Count;
                    CreateChickens(true);
                }
            }

            foreach (var listCitizen in CitizensListsDictionary.Values)
            {
                foreach (var citizen in listCitizen)
                {
                    if (citizen != null)
                    {
                        citizen.Step(Time.deltaTime);
                    }
                }
            }

            // Once the target is cleared, the builder demand is reset here instead of in the event
            // handler.
            if (BuildTarget == null && BuildersNeeded > 0)
            {
                BuildersNeeded = 0;
            }

            // The timer is checked before it is decreased, so the first talk event comes after the
            // initial 6 seconds.
            if (_timeToSpawnTalkEvent <= 0f)
            {
                SpawnTalkEvent();
                _timeToSpawnTalkEvent = UnityEngine.Random.Range(5f, 8f);
            }
            _timeToSpawnTalkEvent -= Time.deltaTime;

            // Every 0.2 seconds the mouse is projected into the world and its z is set to the
            // first non-null crab's z, so only x and y distance count; crabs within 0.1 world
            // units get MouseOver.
            if (_mouseCheckTimer <= 0f && AllCrabs.Count > 0)
            {
                _mouseCheckTimer = 0.2f;
                var mouse = GameCamera.ScreenToWorldPoint(Input.mousePosition);
                foreach (var crab in AllCrabs)
                {
                    if (crab != null)
                    {
                        var mouseYPos = crab.transform.position;
                        mouse.z = mouseYPos.z;
                        break;
                    }
                }
                foreach (var crab in AllCrabs)
                {
                    if ((mouse - crab.transform.position).magnitude < 0.1f)
                    {
                        crab.MouseOver();
                    }
                }
            }
            _mouseCheckTimer -= Time.deltaTime;
        }

        /// <summary>
        /// Runs once per whole second of _floatTime; subtracting 1 keeps the remainder, so 1.3
        /// becomes 0.3. Each citizen under the moving building runs out of its cell, and one random
        /// panic sound plays if any were found.
        /// </summary>
        private void CheckCitizensUnderBuilding()
        {
            if (_floatTime > 1f)
            {
                _floatTime -= 1f;
                var underBuildingCitizens = GetCitizensInCells(_floatingBuildingCells);
                foreach (var character in underBuildingCitizens)
                {
                    character.CellRunOut();
                }
                if (underBuildingCitizens.Count() > 0)
                {
                    var sounds = new List<string>
                    {
                        "citizen_panic_run_1",
                        "citizen_panic_run_2",
                        "citizen_panic_run_3"
                    };

                    _stateManager.SoundManager.PlayFxSound(sounds[UnityEngine.Random.Range(0, sounds.Count)], ChannelType.Center);
                }
            }
        }

        /// <summary>
        /// Builder view only: finds the townhall, hides its door sprite so the door shows open, and
        /// plays the open sound when the main screen has sound started. After about five seconds it
        /// shows the sprite again with the close sound. If no townhall exists at the start, it ends
        /// at once.
        /// </summary>
        public IEnumerator OpenDoor()
        {
            if (_builderView != null)
            {
                TownhallBuildingView = GetTownhallInBuilder();
                if (TownhallBuildingView == null)
                    yield break;
                if (TownhallBuildingView.SpriteDoor != null)
                {
                    TownhallBuildingView.SpriteDoor.enabled = false;
                    var main = _stateManager.Display.CurrentScreen as UiMainScreenView;
                    if (main != null && main.StartedSound)
                    {
                        _stateManager.SoundManager.PlayFxSound("townhall_door_open", ChannelType.Center);
                    }
                }

                var openedTime = 5f;
                while (openedTime > 0f)
                {
                    // Time is counted in fixed steps; at a 0.02 s fixed step the loop runs 250
                    // times.
                    openedTime -= Time.fixedDeltaTime;
                    yield return new WaitForFixedUpdate();
                    // If the townhall view disappears during the wait, the search repeats each
                    // step and opens the door of the new view when found.
                    if (TownhallBuildingView == null)
                    {
                        TownhallBuildingView = GetTownhallInBuilder();
                        if (TownhallBuildingView != null && TownhallBuildingView.SpriteDoor != null)
                        {
                            TownhallBuildingView.SpriteDoor.enabled = false;
                            var main = _stateManager.Display.CurrentScreen as UiMainScreenView;
                            if (main != null && main.StartedSound)
                            {
                                _stateManager.SoundManager.PlayFxSound("townhall_door_open", ChannelType.Center);
                            }
                        }
                    }
                }


                if (TownhallBuildingView == null)
                {
                    TownhallBuildingView = GetTownhallInBuilder();
                }
                if (TownhallBuildingView != null && TownhallBuildingView.SpriteDoor != null)
                {
                    TownhallBuildingView.SpriteDoor.enabled = true;
                    var main = _stateManager.Display.CurrentScreen as UiMainScreenView;
                    if (main != null && main.StartedSound)
                    {
                        _stateManager.SoundManager.PlayFxSound("townhall_door_close", ChannelType.Center);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first building view whose template id is "townhall", or null outside the
        /// builder view.
        /// </summary>
        private UiBuildingView GetTownhallInBuilder()
        {
            if (_builderView != null)
            {
                List<UiBuilderCellView> uiCells = _builderView.Cells;

                foreach (UiBuilderCellView uicell in uiCells)
                {
                    UiBuildingView building = uicell.BuildingPlace.GetComponentInChildren<UiBuildingView>();

                    if (building != null && building.BuildingTemplate.Id == "townhall")
                    {
                        return building;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes exactly the three handlers attached in InitializeResources and clears both
        /// callbacks, so subscribers are not called after teardown.
        /// </summary>
        private void DetachEvents()
        {
            if (_builderView != null)
            {
                _builderView.BuilderMap.Buildings.Event.Detach(_builderView.BuilderMap.Buildings.BuildingTemplateEvent.Building.upgrade_started, OnBuildingUpgradeStarted);
                _builderView.BuilderMap.Buildings.Event.Detach(_builderView.BuilderMap.Buildings.BuildingTemplateEvent.Building.buy, OnBuildingUpgradeStarted);
                _builderView.BuilderMap.Buildings.Event.Detach(_builderView.BuilderMap.Buildings.BuildingTemplateEvent.Building.upgrade_completed, OnBuildingUpgradeCompleted);
            }

            OnAirBuilding = null;
            OnFinishInited = null;
        }

        /// <summary>
        /// Coroutines are stopped first so pending spawns do not touch the cleared lists, and Update
        /// stops until the object is gone at the end of the frame.
        /// Characters stay under their own parents, and only this object is destroyed.
        /// </summary>
        public void Destroy()
        {
            StopAllCoroutines();
            _isInitialized = false;
            DetachEvents();
            _fieldView = null;
            _builderView = null;
            
            AllCrabs.Clear();
            AllChikens.Clear();
            CitizensListsDictionary.Clear();
            CitizensPrefabsDictionary.Clear();
            _spawnCitizensParameters = null;
            // With a GameObject argument this resolves to Unity's Object.Destroy, not to this
            // parameterless method.
            Destroy(gameObject);
        }

        /// <summary>
        /// Gives a building view created after setup the same on-air hook that InitializeResources
        /// set on existing views.
        /// </summary>
        public void BuildingViewCreated(UiBuildingView uiBuildingView)
        {
            uiBuildingView.OnAirStarted = RefreshBuildingsInBuilderOnAirStarted;
        }

        /// <summary>
        /// Invokes the click handler of one random civilian; nothing happens when there are none.
        /// </summary>
        public void ClickOnRandomCitizen()
        {
            if (CitizensListsDictionary[CitizenType.Civilian] != null && CitizensListsDictionary[CitizenType.Civilian].Count > 0)
                CitizensListsDictionary[CitizenType.Civilian][UnityEngine.Random.Range(0, CitizensListsDictionary[CitizenType.Civilian].Count)].OnClick();
        }

        /// <summary>
        /// Stops the spawn and door coroutines when the object is destroyed without going through
        /// Destroy().
        /// </summary>
        void OnDestroy()
        {
            StopAllCoroutines();
        }

        #endregion
    }
}
