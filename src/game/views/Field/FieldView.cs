/*
 * Renders and drives one match-3 board for a Match3Map model inside a Unity scene. Init binds the
 * model, subscribes to its events and builds cells, background, weather and either the ship mask
 * or the totem ship. WaitForLoadResources then preloads pooled views and creates element views,
 * and StartBattle calls Model.Create once that setup is done. Taps, drags, a bot in Update or a
 * recorded replay reach the model through ProcessingActions; the model's iteration records return
 * through event handlers, which split them into per-element, per-booster and per-interaction
 * timelines played by chained coroutines. InProcess and the count of running timelines together
 * gate ControlEnabled, so no new move is accepted while a turn animates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.AssetLib;
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.elements.InteractionVariants;
using Assets.game.match3.model.events.modelParams;
using Assets.game.modelsView.backgrounds;
using Assets.game.modelsView.content;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.modelsView.match3.elements;
using Assets.game.modelsView.match3.interactions;
using Assets.game.stateManager;
using Assets.game.views.Boosters;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using Assets.game.views.Field.AnimationViews.EffectsAnimation;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using Assets.game.views.Field.ElementsViews;
using Assets.game.views.Map;
using Assets.game.views.Widgets;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using Assets.framework.models.pve_maps;
using Assets.framework.models.social_connect;
using UniLinq;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

namespace Assets.game.views.Field
{
    public partial class FieldView : MonoBehaviour
    {
        /// <summary>
        /// Copy of the static counter taken in Init. It names this instance's prefab pool
        /// ("FieldView" plus the number), so DeleyedDestroyCorutine removes exactly the pool this
        /// view added, even after later fields have been created.
        /// </summary>
        private int _currentFieldId;
        /// <summary>
        /// Seconds for one swap leg. Exchange waits a fixed 0.3 s before requesting the match,
        /// while ExchangeAndFlip chains two legs of this length (0.15 there, 0.15 back), so both
        /// paths take about 0.3 s. It also sets the spiral duration in reshuffles.
        /// </summary>
        public const float ExchangeTime = .15f;

        /// <summary>
        /// Width and height of one board cell in local units. Colliders, the mask grid, teleport
        /// slides and the orientation layout all scale by it, so a 2 by 1 element gets a 280 by 140
        /// collider.
        /// </summary>
        public const float CellSize = 140f;
        /// <summary>
        /// Multiplier applied to the row value from ElementView.GetRowPosition when a reshuffled
        /// element lands, so a row value of 3 gives sorting order 600.
        /// </summary>
        public const int SpriteOffset = 200;

        /// <summary>
        /// Shared by all FieldView instances and only ever incremented, so each Init gets a number
        /// that no earlier field in the process has used.
        /// </summary>
        private static int _fieldId;

        public FieldView()  
        {
        }

        public GameObject Root;

        public static Action<string> OnPhraseSend;
        public Action OnFinishAnimation;
        public Action OnAllElementsInited;
        public Action OnVictoryAnimation;
        public Action OnVictoryStartAnimation;
        public Action OnSetElementsEnd;
        public Action OnReplayFinish;
        public Action<ScoreRecord> ScoreChanged;
        public Action<ScoreRecord> PvpScoreChanged;
        public Action<int> OnGetDamage;
        public Action<string, int> TaskChanged;
        public Action<string> OnBuildingDestroy;
        public Action<ElementBase> OnElementsDestroy;
        public Action<BuildingElementBase> AnimateDestroyBuildingAction;

        /// <summary>
        /// Per-element action lists for the current iteration record. CreateFallingView fills them
        /// and AnimateActions consumes them, removing items as it plays. Records tied to a booster
        /// or an interaction go to the two dictionaries below instead.
        /// </summary>
        private readonly Dictionary<ElementBase, List<ActionRecord>> _timeline =
            new Dictionary<ElementBase, List<ActionRecord>>();

        private readonly Dictionary<BoosterMatch3, List<ActionRecord>> _timelineBoosters =
            new Dictionary<BoosterMatch3, List<ActionRecord>>();

        private readonly Dictionary<InteractionBase, List<ActionRecord>> _timelineInteractions =
            new Dictionary<InteractionBase, List<ActionRecord>>();

        /// <summary>
        /// Dispatch table from action type to the method that starts its animation. Each handler
        /// returns extra seconds that AnimateActions adds to the last action's duration before the
        /// timeline counts as finished; types without an entry play nothing but still wait out
        /// their duration. InitField fills it with Add, so InitField must run only once per
        /// instance, because a second Add of the same key throws.
        /// </summary>
        private Dictionary<ActionType, Func<ActionRecord, float>> _actionAnimat =
            new Dictionary<ActionType, Func<ActionRecord, float>>();

        /// <summary>
        /// Returns null for ids at or past the number of built cells, so a lookup made before
        /// InitField has added all 72 views gives null instead of throwing.
        /// </summary>
        public CellView this[int cellId]
        {
            get { return (Cells.Count <= cellId) ? null : Cells[cellId]; }
        }
        public BackgroundController   BackgroundController { get; set; }

        [HideInInspector]
        public TotemShipController TotemShip;

        public UITexture TextureForBackground;
        public MeshFilter MaskMesh;

        public Match3Map Model { get; private set; }

        public Transform CitizensPlace;
        public Transform TotemsShipPlace;
        public GameObject CityManagerPrefab;

        [HideInInspector]
        public Vector3 JumpPoint;

        public BackgroundView BackgroundView { get; private set; }

        public Dictionary<ElementBase, ElementView> Elements { get; private set; }

        public Dictionary<BoosterMatch3, AnimationView> Boosters { get; private set; }

        public List<CellView> Cells { get; private set; }

        public bool ResourcesLoaded { get; private set; }

        /// <summary>
        /// Relative growth of the model's match-element count over the last iteration, computed in
        /// AnimateMatch3 from _prevSumElement.
        /// </summary>
        private float percentNew { get; set; }

        public GameObject CellPrefab;
        public GameObject CellsRoot;
        public GameObject Match3UIPanel;
        public GameObject ElementsRoot;
        public GameObject BoardingPlace;

        public GameObject HUDPlacer;

        public UIGrid BoardingGrid;

        public GameObject CenterOfField;
        [HideInInspector]
        public BoostersController BoostersController;

        public GameObject JobPlaces;
        [HideInInspector]
        public bool IsUseBooster;
        [HideInInspector]
        public bool IsTutorialLock;
        /// <summary>
        /// Starts true, so input stays locked until OnEndTurn or another handler releases it. It is
        /// one of the conditions of ControlEnabled.
        /// </summary>
        [HideInInspector]
        public bool InProcess = true;
        [HideInInspector]
        public bool IsGameOver;
        [HideInInspector]
        public bool IsCombinationsShow;
        [HideInInspector]
        public bool IsLackWindowShow;
        [HideInInspector]
        public int HidenCounter;

        /// <summary>
        /// _highlightTimer clears a selected building's target highlight, _showCombinationsTimer
        /// and _showHighlightTimer drive hints and tutorial highlights, and _replayTimer delays a
        /// replayed booster.
        /// </summary>
        private Timer _highlightTimer;
        private Timer _showCombinationsTimer; 
        private Timer _showHighlightTimer;
        private Timer _replayTimer;

        /// <summary>
        /// Number of timelines still animating. AnimateMatch3 adds one per timeline, and each
        /// AnimateActions chain subtracts one when its last action has run out. Any non-zero value
        /// disables ControlEnabled.
        /// </summary>
        private int _processedElementsCount;
        private int _lackCounter;
        /// <summary>
        /// Seconds to wait before the next replayed booster plays. FinishedReplayBooster sets it
        /// from the booster's DelayAfterUse; a replayed move, phrase or booster callback resets it
        /// to zero.
        /// </summary>
        private float _replayDelay;

        private bool _initedAll;
        /// <summary>
        /// Copied from InstantFalling. When true, SetElements is skipped at load, and the first
        /// iteration-record event builds the board at once through SetField instead of animating
        /// it.
        /// </summary>
        private bool _preInited;
        private bool _isFirst;
        private bool _endVictoryAnimation;
        private bool _isReplayGame;
        private bool _useBot;
        private bool _needHighlight;
        private bool _highlightActive;
        private bool _isRain;
        private bool _isTutorial;
        
        /// <summary>
        /// A value of -1 means no cell is selected; ResetSelection returns both ids to it.
        /// </summary>
        private int _selectedCellId = -1;
        private int _otherSelectedCellId = -1;

        private ElementView _selected;
        private ElementView _otherSelected;
        public CellController CellControllerEffects;

        private StateManager _stateManager;
        private List<object> _replay;
        private ISocialInfo _userInfo;
        private int _score;
        private Jubilation _jubilation;
        private bool _visualBot = true;
        private Mesh _maskMesh;
        /// <summary>
        /// Timers registered here are disposed together by StopFieldCoroutines when the field is
        /// torn down. The hint, tutorial-highlight and replay timers are held only in their own
        /// fields.
        /// </summary>
        private readonly List<Timer> _timers = new List<Timer>();
        public ItemPrefabPool Pool;
        private int _prevSumElement;
        private BuildingElementView _selectedBuilding;
        private GameObject _fxSpiral;
        /// <summary>
        /// Static count of new elements still flying in after a reshuffle; the element whose
        /// landing brings it to zero calls CheckGameover.
        /// </summary>
        private static int _reshuffleCounter;
        private Transform _centerTransform;

        /// <summary>
        /// Switches Update to choosing moves itself. With visualBot false the field skips
        /// animation: ControlEnabled is always true, and several event handlers return early, so
        /// the model runs without waiting for views.
        /// </summary>
        public void SetAsBot(bool visualBot = true)
        {
            _useBot = true;
            _visualBot = visualBot;
        }

        public bool ControlEnabled
        {
            // Input is allowed only with no tutorial lock, no pending turn, no game over, no
            // booster in use and no timeline still animating. A bot without visuals bypasses every
            // check and is always enabled.
            get { return ((!IsTutorialLock && !InProcess) && !IsGameOver && !IsUseBooster && _processedElementsCount == 0) 
                || (_useBot && !_visualBot); }
        }

        public void SetUserId(string userId)
        {
            // Loads the user through the state manager with a callback; OnPlayerLoaded stores the
            // social info whose name is shown on replayed boosters.
            _stateManager.AllUsers.Get(userId, OnPlayerLoaded);
        }

        private void OnPlayerLoaded(SocialConnect socialConnect)
        {
            // A null result leaves _userInfo unchanged, so replay booster labels fall back to
            // empty names.
            if (socialConnect == null)
                return;
            
            _userInfo = socialConnect.SocialInfo;
        }

        /// <summary>
        /// Builds the mask mesh used on ship backgrounds: a grid of Width by Height vertices spaced
        /// CellSize apart, from which quads are emitted only for vertex rows that touch no filled
        /// board cell.
        /// </summary>
        private void GenerateMask()
        {
            _maskMesh = new Mesh();
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            // With these constants, Width = round(14.63) + 1 = 16 columns of vertices and Height =
            // round(10.98) + 3 = 14 rows.
            int Width = Mathf.RoundToInt(64f / 4.375f) + 1;
            int Height = Mathf.RoundToInt(64f / 5.826667f) + 3;

            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    // Vertex (i, j) is stored at index Height * i + j. Vertex (0, 0) sits at
                    // (-1094, 698, -1), and each step in i or j moves it 140 right or 140 down.
                    vertices.Add(new Vector3(-1024f + CellSize * i - CellSize/2, 768f - CellSize * j - CellSize/2, -1f)); 
                }
            }
            bool addBanner = Model.BattleType != GameTypes.PvEBattle;         

            // Collects every vertex row j whose board-column quads (i from 4 to 11, j from 3 to
            // 12) touch a non-empty cell. In the second pass such rows get no quads at all, even
            // outside the board columns.
            List<int> empyRows = new List<int>();
            for (int i = 1; i < Width; i++)
            {
                for (int j = 1; j < Height; j++)
                {
                    if (i > 3 && i <= 11 && j > 2 && j <= 12)
                    {
                        // Maps the quad onto the 8-wide cell grid: current uses cell row j - 4 and
                        // previous uses row j - 3. For i = 4 and j = 3, current is -8, which the
                        // range check ignores, and previous is cell 0.
                        int current = (i - 4) + (j - 4) * 8;
                        int previous = (i - 4) + (j - 3) * 8;
                        // The range checks keep the Model lookup within cells 0 to 71. A quad
                        // counts as touching the board when either of its two cells is not in the
                        // "empty" category.
                        if (
                                previous >= 0 && previous < 72 && !Model.IsCategoryOf(Model[previous], "empty") ||
                                current >= 0 && current < 72 && !Model.IsCategoryOf(Model[current], "empty")
                        )
                        {
                            if (!empyRows.Contains(j))
                            {
                                empyRows.Add(j);
                            }
                        }
                    }                                      
                }
            }
            
            
            for (int i = 1; i < Width; i++)
            {
                for (int j = 1; j < Height; j++)
                {
                    if (addBanner && j == 2 && i > 3 && i <= 11)
                        continue;
                    if (j == 2 && i > 3 && i <= 11)
                        continue;
                    // Same test as the first pass: a quad over a non-empty board cell is left out
                    // of the mesh.
                    if (i > 3 && i <= 11 && j > 2 && j <= 12)
                    {
                        int current = (i - 4) + (j - 4) * 8;
                        int previous = (i - 4) + (j - 3) * 8;

                        if (
                                previous >= 0 && previous < 72 && !Model.IsCategoryOf(Model[previous], "empty") ||
                                current >= 0 && current < 72 && !Model.IsCategoryOf(Model[current], "empty")
                            )
                        {
                            continue;
                        }                       
                    }
                    // Two triangles per quad, from corners (i, j-1), (i, j), (i-1, j) and (i-1,
                    // j), (i-1, j-1), (i, j-1). For i = 1 and j = 1 with Height 14 the indices are
                    // 14, 15, 1 and 1, 0, 14.
                    if (!empyRows.Contains(j))
                    {
                        triangles.Add(Height * i + j - 1);
                        triangles.Add(Height * i + j);
                        triangles.Add(Height * (i - 1) + j);

                        triangles.Add(Height * (i - 1) + j);
                        triangles.Add(Height * (i - 1) + j - 1);
                        triangles.Add(Height * i + j - 1);
                    }                    
                }
            }

            _maskMesh.vertices = vertices.ToArray();
            _maskMesh.triangles = triangles.ToArray();
            // A new Mesh is built on every call and replaces the one on MaskMesh, which must be
            // assigned in the scene.
            MaskMesh.mesh = _maskMesh;
        }

        /// <summary>
        /// Entry point that must run before StartBattle. It binds the model, attaches model events,
        /// creates this field's own prefab pool and builds cells and background in this frame, then
        /// starts WaitForLoadResources, which finishes element setup over later frames.
        /// </summary>
        public void Init(StateManager stateManager, Match3Map model, List<object> replay, int score = 0)
        {
            _stateManager = stateManager;
            // Each Init takes a new number, so two fields alive at once never share a pool name.
            _fieldId++;
            _currentFieldId = _fieldId;
            Model = model;

            BackgroundView = _stateManager.Views.BackgroundsView[Model.BattleView.Background];
            _isTutorial = _stateManager.TutorialDirector.IsEnabled;

            BoostersController = new BoostersController();

            _preInited = model.BattleView.InstantFalling;
            // A non-null replay list switches Update to playing back recorded moves, phrases and
            // boosters.
            _isReplayGame = replay != null;
            if (_isReplayGame)
            {
                _replay = replay;
            }
            _centerTransform = CenterOfField.transform;
            InProcess = true;
            ResourcesLoaded = false;
            IsGameOver = false;

            // Events are attached here and detached in OnDestroy; the two lists must stay in step,
            // or handlers keep firing on a destroyed view.
            AttachEvents();

            Pool = PrefabPool.Instance.AddItemPool(_stateManager, "FieldView" + _currentFieldId);
            InitField();

            // Reads the player's current battle on map "0". In zone "0", a battle id that parses
            // to a number below 5 adds the fx_targets_task animation: id "3" plays it, while "7"
            // or a non-numeric id does not.
            CurrentBattle currentBattle = _stateManager.Player.PveMaps["0"].CurrentBattles["0"];

            int battleId = -1;
            if (currentBattle.CurrentBattleZoneId == "0" &&
                int.TryParse(currentBattle.CurrentBattleId, out battleId) &&
                battleId < 5)
            {
                AnimationView animationView = _stateManager.Display.AddChild(ElementsRoot, "fx_targets_task", false).GetComponent<AnimationView>();
                animationView.Init(_stateManager, new Dictionary<string, object>{{"field_view", this}});
                animationView.Play();
            }

            // Element views are not built here. The coroutine waits for ResourcesLoaded, which
            // InitField has already set by this point, and continues the setup frame by frame.
            StartCoroutine(WaitForLoadResources());
        }

        /// <summary>
        /// Creates the 72 cell views, the action dispatch table, weather, atmosphere sounds, the
        /// background prefab and either the ship mask or the totem ship, plus the boarding views.
        /// Assets are loaded with an empty callback and the returned object is used at once.
        /// </summary>
        private void InitField()
        {
            CellControllerEffects = new CellController();
            CellControllerEffects.Init(_stateManager, this);
            Cells = new List<CellView>();
            Elements = new Dictionary<ElementBase, ElementView>();
            Boosters = new Dictionary<BoosterMatch3, AnimationView>();

            _actionAnimat.Add(ActionType.Create, ActionCreate);
            _actionAnimat.Add(ActionType.Destroy, ActionDestroy);
            _actionAnimat.Add(ActionType.Move, ActionMove);
            _actionAnimat.Add(ActionType.Teleport, ActionTeleport);
            _actionAnimat.Add(ActionType.BoosterActivate, ActionBoosterActivate);
            _actionAnimat.Add(ActionType.BoosterCreate, ActionBoosterCreate);
            _actionAnimat.Add(ActionType.BoosterDestroy, ActionBoosterDestroy);
            _actionAnimat.Add(ActionType.Activate, ActionActivate);
            _actionAnimat.Add(ActionType.Preparing, ActionPrepare);
            _actionAnimat.Add(ActionType.GetDamage, ActionGetDamage);
            _actionAnimat.Add(ActionType.CreateEffect, ActionCreateEffect);
            _actionAnimat.Add(ActionType.DestroyEffect, ActionDestroyEffect);
            _actionAnimat.Add(ActionType.Interact, ActionInteract);

            var tile = _stateManager.Views.ContentsView[BackgroundView.Tile];
            var rs = AssetManager.LoadAsset(tile.Prefab, tile.Path, tile.Extension, tile.Source, typeof(GameObject), obj => { });
            GameObject cellPrefab = (GameObject)rs;
            var cellsWithTile = new List<int>();

            for (int i = 0; i < 72; i++)
            {
                GameObject cell = NGUITools.AddChild(CellsRoot, cellPrefab);
                // Names are zero-padded, so cell 7 becomes "Cell 007" and names sort in board
                // order in the hierarchy.
                cell.name = string.Format("Cell {0:D3}", i);
                
                CellView cellView = cell.GetComponent<CellView>();
                cellView.Init(_stateManager, this, Model, Model[i]);
                Cells.Add(cellView);
                // Empty, transparent or no-tile cells are hidden. Only the cells that show a tile
                // are passed on as neighbours for the edge decals.
                if (Model.IsCategoryOf(Model[i], "empty") || BackgroundView.NoTiles || (Model.BattleView.MapCells.Exist(i.ToString()) && Model.BattleView.MapCells[i.ToString()].TilePaint == "transparent"))
                {
                    cellView.SetActive(false);
                    cellView.DisableAllSprites();
                }
                else
                {
                    cellsWithTile.Add(i);
                }
            }
            // With NoTiles every cell was already hidden above, so neighbour decals are skipped.
            // Otherwise, tiled cells learn which neighbours have tiles and untiled cells get their
            // no-tile decals.
            if (!BackgroundView.NoTiles)
            {
                for (int i = 0; i < 72; i++)
                {
                    if (cellsWithTile.Contains(i))
                    {
                        Cells[i].InitNeighbors(cellsWithTile);
                    }
                    else
                    {
                        Cells[i].EnableNoTileDecals();
                    }
                }
            }

            // Lays out the cell views with the grid's settings once all 72 have been added.
            CellsRoot.GetComponent<UIGrid>().Reposition();

            _fxSpiral = _stateManager.Display.LoadPrefab("fx_spiral", false);

            string backgroundKey = Model.BattleView.Background;
            BackgroundView backgroundView = _stateManager.Views.BackgroundsView[backgroundKey];

            ContentView decorView = _stateManager.Views.ContentsView[backgroundView.Background];

            // Rain is decided in order: replays never rain, PvE follows the level's Rain flag (0
            // off, 1 on), and any other case rolls against PercentRain. The integer Random.Range
            // excludes 100, so PercentRain 30 rains on 30 of the 100 possible rolls. A PvE level
            // with any other Rain value also falls through to the roll.
            _isRain = false;
            
            if (Model.BattleType == GameTypes.ReplayBattle)
            {
                _isRain = false;
            }
            else if(Model.BattleType == GameTypes.PvEBattle && Model.BattleView.Rain == 0)
            {
                _isRain = false;
            }
            else if (Model.BattleType == GameTypes.PvEBattle && Model.BattleView.Rain == 1)
            {
                _isRain = true;
            }
            else if (backgroundView.PercentRain > 0 && Random.Range(0, 100) < backgroundView.PercentRain)
            {
                _isRain = true;
            }

            // Overrides every earlier choice: a PvP battle while the tutorial runs and the
            // "pvp_start_d" version check passes never rains.
            if (Model.BattleType == GameTypes.PvpBattle && _stateManager.TutorialDirector.IsEnabled && _stateManager.Player.Versions.Check("pvp_start_d"))
            {
                _isRain = false;
            }

            // When it rains, the special sound list replaces the normal one; DoDestroy stops
            // whichever list ended up in this field.
            _soundAtmosphere = backgroundView.SoundAtmosphere;
            if (_isRain)
            {
                _stateManager.Display.AddChild(gameObject, "fx_rain_atmosphere", false);
                // Only PvE battles tell the model it is raining; other modes show the rain effect
                // alone.
                Model.IsRain = Model.BattleType == GameTypes.PvEBattle;
                _soundAtmosphere = backgroundView.SpecialSoundAtmosphere;
            }

            foreach (string s in _soundAtmosphere)
            {
                _stateManager.SoundManager.PlaySoundAtmosphere(s);
            }

            var rsBackground = AssetManager.LoadAsset(decorView.Prefab, decorView.Path, decorView.Extension, decorView.Source, typeof(GameObject), obj => { });
            GameObject prefabBackground = (GameObject)rsBackground;
            GameObject backG = NGUITools.AddChild(Root, prefabBackground);
            // The background is placed on its own layer, so cameras can include or exclude it by
            // culling mask.
            backG.transform.localPosition = new Vector3(-100f, 90f);
            backG.layer = LayerMask.NameToLayer("Match3Background");

            BackgroundController = backG.GetComponent<BackgroundController>();
            BackgroundElementsVisibilityController backgroundElementController = backG.GetComponent<BackgroundElementsVisibilityController>();
            if (backgroundElementController != null)
            {
                backgroundElementController.Init(_stateManager);
            }

            ContentView totemView = _stateManager.Views.ContentsView["totems_ship"];
            // Ship backgrounds move the field centre used by reshuffle spirals and get the
            // generated mask. Every other background gets the totem ship instead, so TotemShip
            // stays null on ship levels.
            if (Model.BattleView != null && (Model.BattleView.Background == "pirate_ship" || Model.BattleView.Background == "ship"))
            {
                _centerTransform.localPosition = new Vector3(-140, 20);
                GenerateMask();
            }
            else
            {
                _centerTransform.localPosition = new Vector3(0, 0);
                var rsTotems = AssetManager.LoadAsset(totemView.Prefab, totemView.Path, totemView.Extension, totemView.Source, typeof(GameObject), obj => { });
                GameObject totemPrefab = Instantiate(rsTotems, Vector3.zero, Quaternion.identity) as GameObject;
                if (totemPrefab != null)
                {
                    totemPrefab.transform.parent = TotemsShipPlace;
                    totemPrefab.transform.localScale = Vector3.one;
                    totemPrefab.transform.localPosition = Vector3.zero;
                    TotemShip = totemPrefab.GetComponent<TotemShipController>();
                    TotemShip.Init(_stateManager);

                    // Replays switch the totem ship to its black sail.
                    if (Model.BattleType == GameTypes.ReplayBattle)
                    {
                        TotemShip.SetBlackSail();
                    }
                }
            }
            // Boarding games lay the boarding elements out in a grid. If the background has a
            // "Boat" child with its own "Boat" child, the grid is parented to it and limited to 2
            // per line, and the jump point moves from (560, 630) to (240, 390).
            if (Model.GameType == GameTypes.Boarding)
            {
                JumpPoint =  new Vector3(560f, 630f);

                Transform boat = backG.transform.FindChild("Boat");

                if (boat != null)
                {
                    boat = boat.FindChild("Boat");
                    if (boat != null)
                    {
                        BoardingPlace.transform.position = boat.transform.position;
                        BoardingPlace.transform.rotation = boat.transform.rotation;
                        BoardingPlace.transform.parent = boat.transform;
                        BoardingGrid.maxPerLine = 2;

                        JumpPoint = new Vector3(240f, 390f);
                    }
                }

                // Boarding views use the position overload, so they get no cell. Their colliders
                // are turned off so they take no clicks, and after reparenting the z of their
                // local position is reset to 0.
                foreach (ElementBase elementModel in Model.BoardingElements)
                {
                    InitElementView(elementModel, new Vector3());
                    var view = Elements[elementModel];
                    BoxCollider boxCollider = view.GetComponent<BoxCollider>();
                    if (boxCollider != null)
                    {
                        boxCollider.enabled = false;
                    }
                    view.transform.parent = BoardingGrid.transform;
                    view.transform.localPosition = new Vector3(view.transform.localPosition.x, view.transform.localPosition.y, 0);
                }
                BoardingGrid.Reposition();
            }
            
            _jubilation = new Jubilation(_stateManager, this);
            // Set last, so WaitForLoadResources proceeds only after everything above exists.
            ResourcesLoaded = true;
        }
        
        /// <summary>
        /// Safe to call right after Init: DelayedStart holds Model.Create until
        /// WaitForLoadResources has set _initedAll, then waits a further 0.5 s.
        /// </summary>
        public void StartBattle()
        {
            StartCoroutine(DelayedStart());
        }

        private IEnumerator DelayedStart()
        {
            while (!_initedAll)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(0.5f);

            Model.Create();
        }

        /// <summary>
        /// Load sequence: wait for InitField, preload the pool, enable the background texture
        /// camera, fire OnAllElementsInited, in PvE wait while the bundle loader is shown, build
        /// element views unless instant falling is on, and finally mark the field ready for
        /// DelayedStart.
        /// </summary>
        private IEnumerator WaitForLoadResources()
        {
            while (!ResourcesLoaded)
            {
                yield return new WaitForFixedUpdate();
            }
            yield return StartCoroutine(LoadAllSimpleElementsInMemory());
            _stateManager.Display.BackgroundTextureCamera.gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
            if (OnAllElementsInited != null)
            {
                OnAllElementsInited();
            }
            if (Model.BattleType == GameTypes.PvEBattle)
            {
                while (_stateManager.Display.BundlesLoader.IsShow)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            //пререндер первых кадров
            if (!_preInited)
            {
                yield return StartCoroutine(SetElements());
            }
            _initedAll = true;
        }

        /// <summary>
        /// Fills the pool with one copy for each simple element on the board, so that new ones
        /// are taken from storage instead of being built while playing, then hides the templates.
        /// </summary>
        private IEnumerator LoadAllSimpleElementsInMemory()
        {
            // Counts simple elements by sprite key; for example, 10 cells with key A and 8 with
            // key B give A = 10 and B = 8. One pool preload per key follows, a frame apart.
            var counts = new Dictionary<string, int>();
            foreach (var pair in Model)
            {
                Match3Cell cell = (Match3Cell)pair.Value;
                if (Model.IsSimple(cell))
                {
                    int count;
                    counts.TryGetValue(cell.Element.SpriteKey, out count);
                    counts[cell.Element.SpriteKey] = count + 1;
                }
            }

            foreach (var pair in counts)
            {
                Pool.PreloadPool(pair.Key, pair.Value, null);
                yield return new WaitForEndOfFrame();
            }
            // Reached only after every key has been preloaded.
            Pool.InitComplete();
        }

        /// <summary>
        /// Builds views for every element and trigger already on the board. In PvE, elements that
        /// count toward a task (except boarding ones) start hidden and pop in one by one, the first
        /// after 2.5 s and the rest 0.2 s apart; with five such elements the last starts appearing
        /// at 3.3 s.
        /// </summary>
        private IEnumerator SetElements()
        {
            var waitElements = new List<ElementBase>();
            var triggersElements = new List<ElementBase>();
            var initElementsNoWait = new List<ElementBase>();

            // Sprite keys of triggers, buildings and fences, each listed once, are packed into a
            // 1024 "buildings" atlas before any view is built; OnDestroy destroys that atlas.
            List<string> batches = new List<string>();
            foreach (var pair in Model)
            {
                Match3Cell cell = (Match3Cell)pair.Value;
                if (cell.Trigger != null)
                {
                    triggersElements.Add(cell.Trigger);
                    if(!batches.Contains(cell.Trigger.SpriteKey))
                        batches.Add(cell.Trigger.SpriteKey);
                }

                if (Model.NotEmpty(cell))
                {
                    if (Model.TasksExist(cell.Element).Count > 0 
                        && Model.BattleType == GameTypes.PvEBattle 
                        && !Model.IsTypeOf(cell, "boarding") 
                        && !waitElements.Contains(cell.Element)
                        )
                    {
                        waitElements.Add(cell.Element);
                        // Marks the element to start hidden; PlayAppear shows it later in this
                        // coroutine.
                        cell.Element.InitAnimationEffect = "Hidden";
                    }
                    initElementsNoWait.Add(cell.Element);

                    if (Model.IsBuilding(cell) || Model.IsCategoryOf(cell, "fence"))
                    {
                        BuildingElementBase building = cell.Element as BuildingElementBase;
                        if (!batches.Contains(building.SpriteKey))
                            batches.Add(building.SpriteKey);
                    }
                } 
            }

            _stateManager.Display.BatchController.CreateAtlas("buildings", batches, 1024);

            foreach (var item in initElementsNoWait)
            {
                InitElement(item);
            }

            // Triggers get views at their own cell with visible set to false, which calls
            // SpecElementInited on them.
            foreach (var item in triggersElements)
            {
                InitElementView(item, item.Cell.Id, false, true);
            }

            if (waitElements.Count > 0)
            {
                yield return new WaitForSeconds(2.5f);
            }

            foreach (var waitElement in waitElements)
            {
                Elements[waitElement].PlayAppear();
                yield return new WaitForSeconds(0.2f);
            }

            if (OnSetElementsEnd != null)
            {
                OnSetElementsEnd();
            }
        }

        /// <summary>
        /// Depth-first collection of T: the transform's own component first, then each child's
        /// subtree in child order. Transform.GetChild also returns inactive children, so components
        /// on inactive objects are included. At most one T is taken per object.
        /// </summary>
        public List<T> GetComponentsInTransform<T>(Transform transf) where T : Component
        {
            var result = new List<T>();

            T component = transf.GetComponent<T>();
            if (component != null)
            {
                result.Add(component);
            } 

            for (int i = 0; i < transf.childCount; i++)
            {
                var objs = GetComponentsInTransform<T>(transf.GetChild(i));
                if (objs.Count > 0)
                {
                    result.AddRange(objs);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the view at the element's cell, then applies state that creation does not: an
        /// effect the element already carries and, for bonus elements, the special-element setup.
        /// </summary>
        private void InitElement(ElementBase element)
        {
            InitElementView(element, element.Cell.Id);
            if (element.CurrentEffect != null)
            {
                Elements[element].CreateEffect(element.CurrentEffect);
            }
            if (element is BonusElementBase)
            {
                Elements[element].SpecElementInited();
            }
        }

        /// <summary>
        /// Creates a pooled view for a model that sits on a board cell. If the model already has a
        /// view, only its collider is re-enabled, so repeating the call restores clickability
        /// instead of duplicating the view. The pool request always passes true here, whereas the
        /// position overload uses the element's CanPull setting.
        /// </summary>
        public void InitElementView(ElementBase elementModel, int initCellId, bool fromCreater = false, bool visible = true)
        {
            if (Elements.ContainsKey(elementModel))
            {
                BoxCollider boxColliderView = Elements[elementModel].GetComponent<BoxCollider>();
                if (boxColliderView != null)
                {
                    boxColliderView.enabled = true;
                }
                return;
            }

            Elements[elementModel] = null;
            ElementMatch3View elementMatch3View = _stateManager.Views.Match3View.ElementsView[elementModel.Id];
            GameObject element = Pool.AddChild(ElementsRoot, elementModel.SpriteKey, true);
            ElementView elementView = element.GetComponent<ElementView>();
            
            BoxCollider boxCollider = element.GetComponent<BoxCollider>();
            if (boxCollider == null)
            {
                boxCollider = element.AddComponent<BoxCollider>();
            }
            // The collider covers the element's footprint: Width 2 and Height 1 give 280 by 140,
            // offset by Center times CellSize. Triggers keep a collider but have it disabled, so
            // they never take clicks.
            boxCollider.size = new Vector3(CellSize * elementModel.Width, CellSize * elementModel.Height, 1f);
            boxCollider.center = new Vector3(CellSize * elementModel.Center[0], CellSize * elementModel.Center[1], 0f);
            if (elementModel.Category == "trigger")
            {
                boxCollider.enabled = false;
            }
              

            elementView.Init(_stateManager, Model, elementModel, initCellId, fromCreater, this);
            elementView.Name = elementView.name;
            elementView.OnClicked += OnElementClicked;
            elementView.OnDragged += OnCellDragged;

            Elements[elementModel] = elementView;

            // A Create score is shown once and then removed from the model, so a later call for
            // the same model does not show it again.
            if (elementModel.Scores.ContainsKey(ActionType.Create))
            {
                ShowScore(elementModel.Scores[ActionType.Create]);
                elementModel.Scores.Remove(ActionType.Create);
            }

            // Invisible creation calls SpecElementInited; InitElement does the same for bonus
            // elements.
            if (!visible)
            {
                elementView.SpecElementInited();
            }
        }


        /// <summary>
        /// Variant for views that are not tied to a board cell, placed at a local position, as
        /// InitField does for boarding elements. Unlike the cell overload, an existing view is left
        /// untouched and the collider centre is not set.
        /// </summary>
        public void InitElementView(ElementBase elementModel, Vector3 position)
        {
            if (Elements.ContainsKey(elementModel))
            {
                return;
            }

            Elements[elementModel] = null;
            ElementMatch3View elementMatch3View = _stateManager.Views.Match3View.ElementsView[elementModel.Id];
            GameObject element = Pool.AddChild(ElementsRoot, elementModel.SpriteKey, elementMatch3View.CanPull);
            ElementView elementView = element.GetComponent<ElementView>();

            BoxCollider boxCollider = element.GetComponent<BoxCollider>();
            if (boxCollider == null)
            {
                boxCollider = element.AddComponent<BoxCollider>();
                boxCollider.size = new Vector3(CellSize * elementModel.Width, CellSize * elementModel.Height, 1f);
            }
            else
            {
                boxCollider.size = new Vector3(CellSize * elementModel.Width, CellSize * elementModel.Height, 1f);
            }
            elementView.Init(_stateManager, Model, elementModel, -1, false, this);
            elementView.Name = elementView.name;
            elementView.transform.localPosition = position; 
            elementView.OnClicked += OnElementClicked;
            elementView.OnDragged += OnCellDragged;

            Elements[elementModel] = elementView;

            if (elementModel.Scores.ContainsKey(ActionType.Create))
            {
                ShowScore(elementModel.Scores[ActionType.Create]);
                elementModel.Scores.Remove(ActionType.Create);
            }
        }

        /// <summary>
        /// Unhooks input, picks how the view leaves, then removes it from Elements; a model without
        /// a view is ignored. An empty animationName uses the model's AnimationTarget: no target
        /// calls DestroyElement, a building target calls DamageAnimation and any other target calls
        /// DoDestroy. "nothing" or "create" calls DoDestroy, "destroy" calls DestroyElement, and
        /// any other name plays that state with a random destroy sound. With isEffect the effect
        /// from action is removed instead, so action may be null only when isEffect is false.
        /// </summary>
        public void DestroyElementView(ElementBase elementModel, ActionRecord action, string animationName = "", bool isEffect = false)
        {
            if (Elements.ContainsKey(elementModel))
            {
                if (elementModel.Scores.ContainsKey(ActionType.Destroy))
                {
                    ShowScore(elementModel.Scores[ActionType.Destroy]);
                    elementModel.Scores.Remove(ActionType.Destroy);
                }
                ElementView elementView = Elements[elementModel];

                elementView.OnClicked -= OnElementClicked;
                elementView.OnDragged -= OnCellDragged;
                if (!isEffect)
                {
                    if (string.IsNullOrEmpty(animationName))
                    {
                        if (elementModel.AnimationTarget == null || elementModel.AnimationTarget.TargetElement == null)
                        {
                            elementView.DestroyElement();
                        }
                        else if (elementModel.AnimationTarget.TargetElement is BuildingElementBase)
                        {
                            elementView.DamageAnimation();
                        }
                        else
                        {
                            elementView.DoDestroy();
                        }
                    }
                    else if (animationName == "nothing" || animationName == "create")
                    {
                        elementView.DoDestroy();
                    }
                    else if (animationName == "destroy")
                    {
                        elementView.DestroyElement();
                    }
                    else
                    {
                        if ((elementView.ModelView.DestroySoundsFx.Count > 0))
                        {
                            // The integer Random.Range excludes its upper bound, so any index from
                            // 0 to Count - 1 can be picked.
                            string sound = elementView.ModelView.DestroySoundsFx[Random.Range(0, elementView.ModelView.DestroySoundsFx.Count)];

                            _stateManager.SoundManager.PlayFxSound(sound, ChannelType.Center, LoopType.None);
                        }
                        elementView.PlayAnyState(animationName);
                    }
                }
                else
                {
                    elementView.DestroyEffect(action.ElementEffect, action.ActionEffect);
                }

                Elements.Remove(elementModel);
            }
        }

        /// <summary>
        /// Forwards each task change to TaskChanged; with no subscriber nothing happens.
        /// </summary>
        public void IncTasks(Dictionary<string, int> tasks)
        {
            foreach (var task in tasks)
            {
                if (TaskChanged != null)
                {
                    TaskChanged(task.Key, task.Value);
                }
            }
        }

        public ElementView GetElementView(ElementBase elementBase)
        {
            // Returns null for models without a view, including models removed by
            // DestroyElementView or by a reshuffle.
            return !Elements.ContainsKey(elementBase) ? null : Elements[elementBase];
        }

        /// <summary>
        /// Building views other than boarding ones. GetAllElementViews takes every non-building
        /// view, so the two lists never overlap, and boarding-category buildings appear in neither.
        /// </summary>
        public List<ElementView> GetAllBuildingViews()
        {
            var building = new List<ElementView>();

            foreach (var pair in Elements)
            {
                if (pair.Key is BuildingElementBase && pair.Key.Category != "boarding")
                {
                    building.Add(pair.Value);
                }
            }

            return building;
        }

        public List<ElementView> GetAllElementViews()
        {
            var allElementView = new List<ElementView>();

            foreach (var pair in Elements)
            {
                if (!(pair.Key is BuildingElementBase))
                {
                    allElementView.Add(pair.Value);
                }
            }

            return allElementView;
        }

        /// <summary>
        /// Click handling. A first click on a clickable element selects it, while a click on a
        /// non-clickable one only plays its switch animation. A second click on the selected
        /// element keeps it selected. A click on any other element locks input and asks the model
        /// to process the pair.
        /// </summary>
        public void OnElementClicked(ElementView element)
        {
            if (!ControlEnabled)
            {
                return;
            }

            // Building target highlighting runs on every allowed click, before the selection
            // logic.
            SetActiveInfoBuilder(element);

            // A selected view whose model has been taken away counts as no selection.
            if (_selected == null || _selected.Model == null)
            {
                if (element.Clickable)
                {
                    _selected = element;
					_selected.SetState(ElementViewState.Selected);
                    CellControllerEffects.ShowSelectCell(_selected.Model.Cell.Id);
				}
				else
				{
					element.TrySwitchAnimation();
				}
            }
            else if (_selected == element)
            {
                _selected.SetState(ElementViewState.Selected);
            }
            else
            {
                _otherSelected = element;
                _selectedCellId = _selected.Model.Cell.Id;
                _otherSelectedCellId = _otherSelected.Model.Cell.Id;
                InProcess = true;
                Model.ProcessingActions(_selectedCellId, _otherSelectedCellId);
            }
        }

        /// <summary>
        /// Keeps at most one building's targets highlighted. While a building is shown, a click on
        /// a non-building changes nothing. A click on a building clears the old targets and then
        /// toggles: the same building ends with nothing selected, and another building shows its
        /// own targets.
        /// </summary>
        private void SetActiveInfoBuilder(ElementView element)
        {
            BuildingElementView building = element as BuildingElementView;
            if (_selectedBuilding == null)
            {
                HighlightBuildingCells(building);
            }
            else
            {
                if (building == null)
                {
                    return;
                }
                var list = _selectedBuilding.TargetsForView();
                if ((list != null) && (list.Count != 0))
                {
                    HighlightCells(list, false, false);
                }
                HighlightBuildingCells(building);
            }
        }

        /// <summary>
        /// Toggle for one building. Selecting it shows its targets and starts a 1.5 s timer that
        /// clears them, disposing any earlier timer first so only the latest selection's timeout
        /// stays pending; the callback does nothing if the selection was already dropped.
        /// </summary>
        private void HighlightBuildingCells(BuildingElementView building)
        {
            if (building == null)
            {
                return;
            }
            if (_selectedBuilding == building)
            {
                _selectedBuilding = null;
            }
            else
            {
                _selectedBuilding = building;
                var targetCells = _selectedBuilding.TargetsForView();
                if ((targetCells != null) && (targetCells.Count != 0))
                {
                    HighlightCells(targetCells, true, false);
                    if (_highlightTimer != null)
                    {
                        _timers.Remove(_highlightTimer);
                        _highlightTimer.Dispose();
                        _highlightTimer = null;
                    }
                    _highlightTimer = Timer.Create(1.5f, () =>
                    {
                        if(_selectedBuilding == null)
                            return;
                        HighlightCells(targetCells, false, false);
                        _selectedBuilding = null;
                    });
                    _timers.Add(_highlightTimer);
                }
            }
        }

        private void HighlightCells(List<int> targetCells, bool isHighlighted, bool showArrows)
        {
            foreach (int num in targetCells)
            {
                CellControllerEffects.SetHighlighted(num, isHighlighted, Color.white, false, showArrows);
            }
        }

        /// <summary>
        /// A drag from sender toward cell id swaps the two directly: any previous selection returns
        /// to idle, both views and cells are recorded, and the model is asked to process the move.
        /// The target cell must hold an element that has a view, or the Elements lookup throws.
        /// </summary>
        private void OnCellDragged(ElementView sender, int id)
        {
            if (!ControlEnabled)
            {
                return;
            }

            if (_selected != null)
            {
                _selected.SetState(ElementViewState.Idle);
            }

            _selected = sender;
            _otherSelected = Elements[Model[id].Element];
            _selectedCellId = _selected.Model.Cell.Id;
            _otherSelectedCellId = _otherSelected.Model.Cell.Id;

            InProcess = true;
            Model.ProcessingActions(_selectedCellId, _otherSelectedCellId);
        }

        /// <summary>
        /// Map creation and continuing after a game over both start the hint timers; OnContinueGame
        /// first clears IsGameOver, so ShowCombination does not return early.
        /// </summary>
        private void OnMapCreated(CoreParams cp, IModelParams modelParams)
        {
            ShowCombination();
        }

        private void OnContinueGame(CoreParams cp, IModelParams modelParams)
        {
            IsGameOver = false;
            ShowCombination();
        }

        /// <summary>
        /// Spent-step number whose tutorial highlight is on, or -1 once it has been cleared; it
        /// starts at 0.
        /// </summary>
        private int _prevIndex;
        /// <summary>
        /// Locks input for the turn and records the element count, so AnimateMatch3 can measure
        /// growth. If a tutorial highlight set by ShowCombination is active, its cells are switched
        /// off and _prevIndex becomes -1, so each highlight is cleared only once.
        /// </summary>
        private void OnStartTurn(CoreParams cp, IModelParams param)
        {
            InProcess = true;
            _prevSumElement = Model.GetMatchElementsCount();

            if (_prevIndex == -1)
            {
                return;
            }

            int prev = _prevIndex;

            if (Model.IsTutorialActive && _highlightActive && Model.BattleView.HighlightCells.ContainsKey(prev.ToString()))
            {
                _highlightActive = false;
                _prevIndex = -1;
                foreach (object cell in Model.BattleView.HighlightCells[prev.ToString()] as List<object>)
                {
                    // Convert.ToInt32 accepts whichever boxed numeric type the level data holds.
                    int index = Convert.ToInt32(cell);
                    CellControllerEffects.SetHighlighted(index, false, Color.white, false, false);
                }
            }
        }

        /// <summary>
        /// Releases input after a short pause, 0.1 s normally or 0.3 s in replays, once cross marks
        /// on cells are refreshed and the selection and lack counters are cleared.
        /// </summary>
        private void OnEndTurn(CoreParams cp, IModelParams param)
        {
            float dur = !_isReplayGame ? 0.1f : 0.3f;

            _timers.Add(Timer.Create(dur, () =>
            {

                SetEffectsToCells();
                InProcess = false;

                ResetSelection();

                IsLackWindowShow = false;
                _lackCounter = 0;
            }));
		}

        /// <summary>
        /// Reshuffle event. Non-visual bots ignore it; otherwise input is locked, the selection
        /// cleared and the spiral animation started, whether or not a booster caused the reshuffle.
        /// </summary>
        private void OnRebuild(CoreParams cp, IModelParams modelParams)
        {
            if (_useBot && !_visualBot)
            {
                return;
            }
            InProcess = true;

            ResetSelection();

            RebuildParams rebuildParams = (RebuildParams)modelParams;
            if (!rebuildParams.FromBooster)
            {
                 AnimateReshuffleStart(rebuildParams);
            }
            else
            {
                AnimateReshuffleStart(rebuildParams);   
            }
        }

        private void ResetSelection()
        {
            _selected = null;
            _selectedCellId = -1;
            _otherSelected = null;
            _otherSelectedCellId = -1;
        }

        /// <summary>
        /// The hint timer is disposed first in every case. A repeated game-over event only releases
        /// input. The first one sets IsGameOver: PvE battles other than FindChest run
        /// AnimateVictory on a win or call Model.GameOver on a loss, and every other mode calls Win
        /// or GameOver at once.
        /// </summary>
        private void OnGameOver(CoreParams cp, IModelParams modelParams)
        {

            if (_showCombinationsTimer != null)
            {
                _showCombinationsTimer.Dispose();
            }
            _showCombinationsTimer = null;
            if (IsGameOver)
            {
                
				InProcess = false;
                return;
            }

            GameOverParams gameOverParams = (GameOverParams)modelParams;
            IsGameOver = true;
            if (Model.BattleType == GameTypes.PvEBattle && Model.GameType != GameTypes.FindChest)
            {
                if (gameOverParams.IsVictory)
                {
                    Model.GameVictory = true;

                    StartCoroutine(AnimateVictory());
                }
                else
                {
                    Model.GameOver();
                }
            }
            else
            {
                if (gameOverParams.IsVictory)
                {
                    Model.Win();
                }
                else
                {
                    Model.GameOver();
                }
            }
        }

        /// <summary>
        /// The first record after an instant-falling start builds every element in place and checks
        /// for game over; later records are animated.
        /// </summary>
        private void OnShowIterationRecord(CoreParams cp, IModelParams modelParams)
        {
            if (_preInited)
            {
                _preInited = false;
                SetField();
            }
            else
            {
                IterationsRecordParams actionParams = (IterationsRecordParams)modelParams;
                ShowMatch3(actionParams.IterationsRecord.ToList());
            }
        }

        /// <summary>
        /// A tick reporting that the game should end acts only while input is free, so the check
        /// never interrupts a turn that is still animating.
        /// </summary>
        private void OnTimerTick(CoreParams cp, IModelParams param)
        {
            Match3MapParams mapParams = param as Match3MapParams;
            if (mapParams != null && mapParams.GameOwer && ControlEnabled)
            {
                InProcess = true;
                Model.CheckGameover();
            }
        }

        private void SetField()
        {
            foreach (var pair in Model)
            {
                Match3Cell cell = (Match3Cell)pair.Value;
                if (Model.NotEmpty(cell))
                {
                    InitElement(cell.Element);
                }
            }
            Model.CheckGameover();
        }

        /// <summary>
        /// Reacts to the model's exchange step by Type. 1 animates there and back and unlocks. 2
        /// animates and requests the match, or with nothing selected only records the pair and
        /// unlocks. 3 merges or swaps depending on the interaction's ExchangeEffect. 4 swaps at
        /// move cost 0. Any other value treats the second element as a new selection or a link
        /// attempt.
        /// </summary>
        private void OnExchangeStep(CoreParams cp, IModelParams modelParams)
        {
            ExchangeParams @params = (ExchangeParams)modelParams;
            InProcess = true;
            // Without visuals, only type 2 goes on to the match request; every other type returns
            // here with input still locked.
            if (_useBot && !_visualBot)
            {
                if (@params.Type == 2)
                {
                    GameMatch3Request();
                }
                return;
            }
            if (@params.Type == 1)
            {
                ExchangeAndFlip();
            }
            else if (@params.Type == 2)
            {
                if (_selected == null)
                {
                    // Views are taken crosswise: _selected is the element now at Cell2, while
                    // _selectedCellId is Cell1.
                    _selected = Elements[Model[@params.Cell2].Element];
                    _otherSelected = Elements[Model[@params.Cell1].Element];
                    _selectedCellId = @params.Cell1;
                    _otherSelectedCellId = @params.Cell2;
                    InProcess = false;
                }
                else
                {
                    Exchange();
                }
            }
            else if (@params.Type == 3)
            {
                InteractionView interactionView = _stateManager.Views.Match3View.InteractionsView[@params.InteractionId];
                if (interactionView.ExchangeEffect == "merge")
                {
                    // Merge: the first view drops to sorting order -500 and stops updating its
                    // order, both views play "Transform", only the first moves across, and after
                    // one ExchangeTime the selection is cleared and the match requested.
                    _selected.IsUpdateSortingOrder = false;
                    _selected.SetSortingOrder(-500);
                    _selected.IsMerge = true;
                    _selected.PlayAnyState("Transform", false);
                    _otherSelected.IsMerge = true;
                    _otherSelected.PlayAnyState("Transform", false);

                    _selected.ExchangeWith(_otherSelectedCellId, _selectedCellId, ExchangeTime, false);
                    _timers.Add(Timer.Create(ExchangeTime, () =>
                    {
                        _selected = null;
                        _otherSelected = null;
                        GameMatch3Request();
                    }));
                    
                }
                else
                {
                    Exchange();
                }
            }
            else if (@params.Type == 4)
            {
                _selected = Elements[Model[@params.Cell2].Element];
                _otherSelected = Elements[Model[@params.Cell1].Element];
                _selectedCellId = @params.Cell1;
                _otherSelectedCellId = @params.Cell2;
                Exchange(0);
            }
            else
            {
                // Fallback: a clickable non-building target replaces the selection. Otherwise the
                // selected view plays a switch animation toward the link direction, and if the
                // target is not clickable the selection and its cell marker are dropped.
                if (!Model.IsAnyBuilding(_otherSelected.Model.Cell) && _otherSelected.Clickable)
				{
					_selected.SetState(ElementViewState.Idle);
                    _selected = _otherSelected;
					_selected.SetState(ElementViewState.Selected);
                    CellControllerEffects.ShowSelectCell(_selected.Model.Cell.Id);
                }
                else
				{
					_selected.TrySwitchAnimation(_selected.Model.Cell.CheckLinkDirection(_otherSelected.Model.Cell.Id));
					if (!_otherSelected.Clickable)
					{
						_selected = null; //Слетает выделение
                        CellControllerEffects.HideSelectCell();
                    }
                }
                _otherSelected = null;
                InProcess = false;
            }
        }

        private System.Collections.Generic.List<string> _soundAtmosphere = new List<string>();

        /// <summary>
        /// Splits a flat iteration record into per-owner timelines: records with a booster go to
        /// _timelineBoosters, otherwise records with an interaction go to _timelineInteractions,
        /// and the rest go to _timeline by element. Each stored record is a new ActionRecord built
        /// from the original. Element timelines are then compressed and tagged with LastMove.
        /// </summary>
        private void CreateFallingView(List<ActionRecord> recordFromMatch3)
        {
            _timeline.Clear();
            _timelineBoosters.Clear();
            _timelineInteractions.Clear();

            var preferFall = new float[Match3Map.Width];
            for (int i = 0; i < Match3Map.Width; i++)
            {
                preferFall[i] = _isFirst ? 0 : 0.4f;
            }
            _isFirst = true;

            foreach (ActionRecord actionRecord in recordFromMatch3)
            {
                if (actionRecord.Booster != null)
                {
                    if (!_timelineBoosters.ContainsKey(actionRecord.Booster))
                    {
                        _timelineBoosters[actionRecord.Booster] = new List<ActionRecord>();
                    }
                    var copyRec = new ActionRecord(actionRecord);
                    _timelineBoosters[actionRecord.Booster].Add(copyRec);
                }
                else if (actionRecord.Interaction != null)
                {
                    if (!_timelineInteractions.ContainsKey(actionRecord.Interaction))
                    {
                        _timelineInteractions[actionRecord.Interaction] = new List<ActionRecord>();
                    }
                    var copyRec = new ActionRecord(actionRecord);
                    _timelineInteractions[actionRecord.Interaction].Add(copyRec);
                }
                else
                {
                    if (!_timeline.ContainsKey(actionRecord.Element))
                    {
                        _timeline[actionRecord.Element] = new List<ActionRecord>();
                    }
                    var copyRec = new ActionRecord(actionRecord);
                    _timeline[actionRecord.Element].Add(copyRec);
                }

                
            }


            foreach (var timeRec in _timeline)
            {
                ActionRecord oldRec = null;
                var removedRecords = new List<ActionRecord>();
                foreach (ActionRecord actionRecord in timeRec.Value)
                {
                    if (oldRec == null)
                    {
                        oldRec = actionRecord;
                        continue;
                    }
                    // A zero-length record stays in the list and does not break a chain: the next
                    // record is still compared with the one kept before it.
                    if (actionRecord.Duration == 0) //Упаковываем дейсвитя с нулевой длительностью
                    {
                        continue;
                    }
                    // A record joins the previous kept one when type and link direction match, it
                    // starts at the cell where that one ends, and it starts exactly when that one
                    // ends. Move 3→11 at 0 s for 0.1 s and Move 11→19 at 0.1 s for 0.1 s become
                    // Move 3→19 lasting 0.2 s. Merged records are removed after the loop, not
                    // during enumeration.
                    if (oldRec.Type == actionRecord.Type &&
                        oldRec.MoveToId == actionRecord.MoveFromId &&
                        oldRec.LinkDirection == actionRecord.LinkDirection &&
                        Math.Abs(oldRec.Duration + oldRec.StartTime - actionRecord.StartTime) < .000001f)
                    {
                        //Packeging
                        oldRec.MoveToId = actionRecord.MoveToId;
                        oldRec.CellId = actionRecord.CellId;
                        oldRec.Duration += actionRecord.Duration;
                        oldRec.EndIteration = actionRecord.EndIteration;
                        removedRecords.Add(actionRecord);
                    }
                    else
                    {
                        oldRec = actionRecord;
                    }
                    
                }
                //Удаляем упаковленные action
                foreach (ActionRecord removedRec in removedRecords)
                {
                    timeRec.Value.Remove(removedRec);
                }

                //Расстановка признаков LastMove
                ActionRecord prewRec = null;
                // Every Move starts flagged LastMove, and a Teleport clears the flag on the record
                // just before it, so only moves that are not directly followed by a teleport keep
                // it.
                foreach (ActionRecord actionRecord in timeRec.Value)
                {
                    actionRecord.LastMove = actionRecord.Type == ActionType.Move;
                    if (prewRec != null && actionRecord.Type == ActionType.Teleport)
                    {
                        prewRec.LastMove = false;
                    }
                    prewRec = actionRecord;
                }
            }
        }


        private void ShowMatch3(List<ActionRecord> record)
        {
            StartCoroutine(AnimateMatch3(record));
        }

        /// <summary>
        /// Swaps the two selected views with a spring. 0.3 s later it returns them to idle, clears
        /// them and asks the model to run the match at the given move cost, which is 0 for type 4
        /// exchange steps.
        /// </summary>
        void Exchange(int cost = 1)
        {
            AnimateExchange(ExchangeTime, true);
            _timers.Add(Timer.Create(.3f, () =>
            {
                _selected.SetState(ElementViewState.Idle);
                _otherSelected.SetState(ElementViewState.Idle);

                _selected = null;
                _otherSelected = null;

                GameMatch3Request(cost);
            }));
        }

        /// <summary>
        /// Plays the swap and then the same swap reversed, each ExchangeTime long, then resets
        /// selection and unlocks input; no match is requested.
        /// </summary>
        void ExchangeAndFlip()
        {
            AnimateExchange(ExchangeTime, false);
            _timers.Add(Timer.Create(ExchangeTime, () =>
            {
                AnimateExchange(ExchangeTime, false, true);
                _timers.Add(Timer.Create(ExchangeTime, () =>
                {
                    
                    _selected.SetState(ElementViewState.Idle);
                    _otherSelected.SetState(ElementViewState.Idle);

                    _selected = null;
                    _otherSelected = null;

                    InProcess = false;
                }));
            }));
        }

        /// <summary>
        /// Converts leftover steps into score in PvE step games. At most 6 star drops play, each
        /// worth (int)(decStep × stepScore), and the final pass zeroes the steps and adds the
        /// remainder. With 10 steps and 30 points per step, decStep is 1.667, so each of 6 drops
        /// shows 50 and takes 1 step; the last pass removes the remaining 4 steps and adds 300 − 50
        /// × 6 = 0.
        /// </summary>
        IEnumerator AnimateStepsVictory()
        {
            if (Model.Steps <= 0 || Model.GameType == GameTypes.Time 
                || Model.GameType == GameTypes.FindChest || Model.BattleType != GameTypes.PvEBattle)
            {
                yield break;
            }
            VictoryAnimation();
            ContentView view= _stateManager.Views.ContentsView["fx_star_drops"];
            var rs = AssetManager.LoadAsset(view.Prefab, view.Path, view.Extension, view.Source, typeof(GameObject), obj => { });
            GameObject viewPrefab = rs as GameObject;
            yield return new WaitForSeconds(0.1f);
            int stepScore = Model.ScoresHandler.GetPoints("step");
            int stepsOld = Model.Steps;
            int steps = stepsOld >= 7 ? 6 : stepsOld;
            float decStep = stepsOld >= 7 ? stepsOld/6f : 1;
            for (int i = 0; i <= steps; i++)
            {
                // For i below steps, subtract (int)decStep, which is 1 for 10 leftover steps. On
                // the last pass, subtract whatever remains, so Steps ends at 0.
                Model.Steps -= i != steps ? (int) decStep : Model.Steps;
                Model.Event.Call(Model.Match3MapEvent.changeSteps, Model);
                if (i == steps)
                {
                    int delta = stepsOld*stepScore - (int)(decStep* stepScore) * steps;
                    ScoreChanged(new ScoreRecord { Points = delta});
                    Model.AddScore(delta);
                }
                else
                {
                    StarDropsAnimationView fx = NGUITools.AddChild(gameObject, viewPrefab).GetComponent<StarDropsAnimationView>();
                    fx.Init(_stateManager, new Dictionary<string, object>{{"field_view", this}});
                    // Sound names cycle from destroy_note_1 to destroy_note_12 by index.
                    fx.SetParams((int)(decStep * stepScore), "destroy_note_" + (i % 12 + 1));
                    fx.Play();
                    yield return new WaitForSeconds(0.4f);
                }
            }
            yield return new WaitForSeconds(0.4f + steps*0.4f);
        }

        /// <summary>
        /// Win sequence. It waits for the jubilation effect and announces the bonus animation when
        /// steps or unused bonus elements remain outside time games. In step games it spends
        /// leftover steps through "add_fatality_element", counting them down 0.3 s apart, then
        /// fires "activate_fatality_element" until no bonus without an effect remains, and ends
        /// with Model.Win once input is free. Non-visual bots win at once; non-PvE battles with
        /// steps left return without calling Win.
        /// </summary>
        IEnumerator AnimateVictory()
        {

            IEnumerable<Match3Cell> bonusesElements = Model.GetAllCells(cell => Model.IsBonus(cell) && !Model.IsHasEffect(cell));
            bool isBonusAnimation = false;

            while (_jubilation.IsPlayFx)
            {
                yield return new WaitForEndOfFrame();
            }

            if (Model.Steps > 0 || bonusesElements.Count() > 0)
            {
                if (Model.GameType != GameTypes.Time && Model.BattleType == GameTypes.PvEBattle)
                {
                    isBonusAnimation = true;
                    if (OnVictoryStartAnimation != null)
                    {
                        OnVictoryStartAnimation();
                    }
                }
            }
            if (_useBot && !_visualBot)
            {
                Model.Win();
                yield break;
            }

            if (isBonusAnimation)
            {
                yield return new WaitForSeconds(0.5f);
            }

            bool isBonusPlayEnd = false;

            // Выжигание элементов в случае остаток времени
            if (Model.Steps > 0 && Model.GameType != GameTypes.Time)
            {
                if (Model.BattleType != GameTypes.PvEBattle)
                {
                    yield break;
                }
                BoosterMatch3 boosterPvp = (BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3), "add_fatality_element", Model,
                    "add_fatality_element", Model.BoostersRepository.GetNode("add_fatality_element"), Model.User);
                boosterPvp.Activate(new List<int>{-1});
                // Counts down from the value read before the loop, one step each 0.3 s, so 5 steps
                // take 1.5 s.
                int countStep = Model.Steps;
                for (int i = 0; i < countStep; i++)
                {
                    Model.Steps -= 1;
                    Model.Event.Call(Model.Match3MapEvent.changeSteps, Model);
                    yield return new WaitForSeconds(0.3f);
                }

                while (InProcess)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // The booster fires at least once even when no bonus remains. The loop ends on the
            // pass that finds no bonus, after that pass has waited for the field to settle.
            do
            {
                // Выжигание бонусного элемента
                BoosterMatch3 boosterPvp = (BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3), "activate_fatality_element", Model,
                    "activate_fatality_element", Model.BoostersRepository.GetNode("activate_fatality_element"), Model.User);
                boosterPvp.Activate(new List<int> { -1 });

                IEnumerable<Match3Cell> bonuses = Model.GetAllCells(cell => Model.IsBonus(cell) && !Model.IsHasEffect(cell));
                Match3Cell bonus = bonuses.FirstOrDefault();
                if (bonus == null && !isBonusPlayEnd)
                {
                    isBonusPlayEnd = true;
                    if (OnVictoryAnimation != null)
                    {
                        OnVictoryAnimation();
                    }
                }

                while (InProcess)
                {
                    yield return new WaitForEndOfFrame();
                }

            } while (!isBonusPlayEnd);

            // With steps still left, victory poses end and the model runs an iteration that costs
            // no step; otherwise input is released, after a 1 s pause when the bonus animation was
            // announced.
            if (Model.Steps > 0 && Model.GameType != GameTypes.Time)
            {
                EndVictoryAnimation();
                InProcess = true;
                Model.ResetFieldStates();
                Model.GameMatch3NoStep();
            }
            else
            {
                if (isBonusAnimation)
                {
                    yield return new WaitForSeconds(1f);
                }
                InProcess = false;
				_endVictoryAnimation = true;
            }

            while (InProcess)
            {
                yield return new WaitForEndOfFrame();
            }

            Model.Win();
         }


		/// <summary>
		/// Each non-building view starts its victory pose after its own random delay of 0.5 to 1.5
		/// s, so the poses do not all begin in the same frame.
		/// </summary>
		void VictoryAnimation()
		{
			foreach (var pair in Elements)
			{
                if (Model.IsAnyBuilding(pair.Key.Cell))
                    continue;
				var item= new KeyValuePair<ElementBase, ElementView>(pair.Key,pair.Value);

					_timers.Add(new Timer(UnityEngine.Random.Range(0.5f, 1.5f),
										  () =>
					{
						item.Value.PlayVictory();
					}));
			}

		}
		void EndVictoryAnimation()
		{
			foreach (var pair in Elements)
			{
				if (Model.IsAnyBuilding(pair.Key.Cell))
					continue;
				var item = new KeyValuePair<ElementBase, ElementView>(pair.Key, pair.Value);
				item.Value.EndPlayVictory();

			}
		}
        /// <summary>
        /// Stops coroutines on every existing view; null entries are skipped.
        /// </summary>
        public void StopAllAnimation()
        {
            foreach (var pair in Elements)
            { 
                if (pair.Value != null)
                {
                    pair.Value.StopAllCoroutines();
                }
            }
        }


        /// <summary>
        /// Creates the view after the model's CreateDelay and returns that delay to AnimateActions.
        /// First, the elements being combined play their combine animation, and the combine sound
        /// plays once. A boarding element, whose view already exists from the boarding grid, is
        /// moved back under ElementsRoot and plays its boarding animation. An empty SpriteKey
        /// creates nothing and returns 0.
        /// </summary>
        float ActionCreate(ActionRecord action)
        {
            ElementBase elementModel = action.Element;

            float delay = 0f;

            if (!string.IsNullOrEmpty(elementModel.SpriteKey))
            {
                foreach (ElementBase combine in action.Element.CombineTargets)
                {
                    if (Elements.ContainsKey(combine))
                    {
                        ElementView combineView = Elements[combine];
                        
                        combineView.CombineAnimation();
                    }
                }
                if (action.Element.CombineTargets.Count > 0)
                {
                    ElementMatch3View elementMatch3View = _stateManager.Views.Match3View.ElementsView[elementModel.Id];
                    
                    if (!string.IsNullOrEmpty(elementMatch3View.CombineSoundFx))
                    {
                        _stateManager.SoundManager.PlayFxSound(elementMatch3View.CombineSoundFx, ChannelType.Center, LoopType.None);
                    }
                }

                if (elementModel.Category == "boarding")
                {
                    Elements[elementModel].transform.parent = ElementsRoot.transform;
                    var auroraView = Elements[elementModel] as BoardingElementView;
                    if (auroraView != null)
                    {
                        auroraView.BoardingAnimation();
                    }
                }
                delay = elementModel.CreateDelay;
                _timers.Add(Timer.Create(delay, () =>
                {
                    InitElementView(elementModel, action.CellId);
                }));
            }
            return delay;
        }

        /// <summary>
        /// Elements that have a CombineElement are skipped here. Others are destroyed after
        /// DestroyDelay using the record's animation name, and PvP building tasks notify
        /// AnimateDestroyBuildingAction at once rather than after the delay.
        /// </summary>
        float ActionDestroy(ActionRecord action)
        {
            ElementBase elementModel = action.Element;

            float delay = 0f;
            if (elementModel.CombineElement == null)
            {
                delay = elementModel.DestroyDelay;
                _timers.Add(Timer.Create(delay, () =>
                {
                    DestroyElementView(elementModel, action, action.AnimationEffect);
                }));

                if (elementModel.IsPvpBuildingTask && AnimateDestroyBuildingAction != null)
                {
                    AnimateDestroyBuildingAction(elementModel as BuildingElementBase);
                }
            }
            return delay;
        }

        /// <summary>
        /// Makes sure a view exists at the move's source cell, passing on whether the element comes
        /// from a creator, and hands the whole move record to the view's falling animation.
        /// </summary>
        float ActionMove(ActionRecord action)
        {
            ElementBase elementModel = action.Element;

            InitElementView(elementModel, action.MoveFromId, action.FromCreater);
            Elements[elementModel].SetAnimationFalling(action);

            return 0f;
        }

        /// <summary>
        /// Two-part slide. A clone of the view, with its animator off, drops one cell (140 down)
        /// over the record's duration and is destroyed afterwards, while the real view is placed 70
        /// above the destination cell and slides into it over the same time. The clone's curve ends
        /// with tangent 2, so it starts slow and speeds up; the real view's curve has flat ends,
        /// easing in and out.
        /// </summary>
        float ActionTeleport(ActionRecord action)
        {
            ElementBase elementModel = action.Element;

            Elements[elementModel].SetActiveTween(false);
            GameObject clone = NGUITools.AddChild(ElementsRoot, Elements[elementModel].gameObject);
            if (clone != null)
            {
                Animator cloneAnimator = clone.GetComponent<Animator>();
                if (cloneAnimator != null)
                {
                    cloneAnimator.enabled = false;
                }
                clone.transform.localPosition = Elements[elementModel].transform.localPosition;
                TweenPosition downTween = clone.GetComponent<TweenPosition>();
                downTween.from = clone.transform.localPosition;
                downTween.to = downTween.from + new Vector3(0, -CellSize);
                downTween.duration = action.Duration;
                downTween.delay = 0f;
                downTween.animationCurve =
                    new AnimationCurve(new Keyframe(0, 0, 0, 0),
                        new Keyframe(1, 1, 2, 2));
                downTween.ResetToBeginning();
                downTween.PlayForward();
                _timers.Add(Timer.Create(downTween.duration, () =>
                {
                    Destroy(clone);
                }));
            }

            Elements[elementModel].transform.localPosition = ElementView.TransformIndexToPosition(action.CellId) + new Vector3(0, 70);
            TweenPosition upTween = Elements[elementModel].GetComponent<TweenPosition>();
            upTween.from = Elements[elementModel].transform.localPosition;
            upTween.to = ElementView.TransformIndexToPosition(action.CellId);
            upTween.duration = action.Duration;
            upTween.delay = 0f;
            upTween.animationCurve =
                new AnimationCurve(new Keyframe(0, 0),
                    new Keyframe(1, 1));
            upTween.ResetToBeginning();
            upTween.PlayForward();

            return 0f;
        }

        /// <summary>
        /// Plays the interaction's effect prefab when that content exists; otherwise nothing is
        /// shown. It adds no extra wait.
        /// </summary>
        float ActionInteract(ActionRecord action)
        {
            InteractionBase interaction = action.Interaction;
            InteractionView interactionView = _stateManager.Views.Match3View.InteractionsView[interaction.Id];
            if (_stateManager.Views.ContentsView.Exist(interactionView.Effect))
            {
                ContentView view = _stateManager.Views.ContentsView[interactionView.Effect];
                var rs = AssetManager.LoadAsset(view.Prefab, view.Path, view.Extension, view.Source, typeof(GameObject), obj => { });
                GameObject effectPrefab = rs as GameObject;
                AnimationView fx = NGUITools.AddChild(ElementsRoot, effectPrefab).GetComponent<AnimationView>();
                fx.Init(_stateManager, new Dictionary<string, object>{{"field_view", this}, {"interaction", interaction}});
                fx.Play();
            }
            return 0f;
        }

        /// <summary>
        /// Spawns the booster's effect and stores it in Boosters, so later activate and destroy
        /// records can reach it. Boosters whose effect content is missing are not stored, so those
        /// records do nothing for them. "start_pvp_all_damage" also starts the totem ship's attack.
        /// </summary>
        float ActionBoosterCreate(ActionRecord action)
        {
            BoosterMatch3 booster = action.Booster;
            BoosterMatch3View boosterView = _stateManager.Views.Match3View.BoosterMatch3View[booster.Id];
            if (_stateManager.Views.ContentsView.Exist(boosterView.Effect))
            {
                ContentView view = _stateManager.Views.ContentsView[boosterView.Effect];
                var rs = AssetManager.LoadAsset(view.Prefab, view.Path, view.Extension, view.Source, typeof(GameObject), obj => { });
                GameObject effectPrefab = rs as GameObject;
                BoosterAnimationView fx = NGUITools.AddChild(ElementsRoot, effectPrefab).GetComponent<BoosterAnimationView>();
                Boosters[booster] = fx;
                fx.Init(_stateManager, new Dictionary<string, object>{{"field_view", this}, {"booster_match3", booster}});
                fx.Play();
                if (booster.Id == "start_pvp_all_damage")
                {
                    TotemShip.StartAttackAnimation();
                }
            }
            return 0f;
        }

        float ActionBoosterActivate(ActionRecord action)
        {
            BoosterMatch3 booster = action.Booster;
            if (Boosters.ContainsKey(booster))
            {
                Boosters[booster].Active();
            }
            return 0f;
        }

        float ActionBoosterDestroy(ActionRecord action)
        {
            BoosterMatch3 booster = action.Booster;
            if (Boosters.ContainsKey(booster))
            {
                Boosters[booster].Stop();
                Boosters.Remove(booster);
            }
            return 0f;
        }

        float ActionActivate(ActionRecord action)
        {
            ElementBase elementModel = action.Element;
            if (Elements.ContainsKey(elementModel))
            {
                Elements[elementModel].Activate(this, "Activated", action.HideFx);
                if (action.TypeForCells == ActionType.Destroy)
                {
                    Elements[elementModel].SafeDestroy();
                }
                if (elementModel.Scores.ContainsKey(ActionType.Destroy))
                {
                    ShowScore(elementModel.Scores[ActionType.Destroy]);
                    elementModel.Scores.Remove(ActionType.Destroy);
                }
            }
            return 0f;
        }

        float ActionPrepare(ActionRecord action)
        {
            ElementBase elementModel = action.Element;
            if (Elements.ContainsKey(elementModel))
            {
                Elements[elementModel].Activate(this, "Prepare", false);
            }
            return 0f;
        }

        /// <summary>
        /// Only building views react. When damage plus crit is positive, building, defence_building
        /// and fence categories emit hit particles, the damage label appears at the cell from the
        /// model's GetDamage score record, health drops by the sum, and the view plays "Damage".
        /// OnGetDamage receives only the base damage: Damage 40 with CritDamage 10 takes 50 from
        /// the building and reports 40.
        /// </summary>
        float ActionGetDamage(ActionRecord action)
        {
            ElementBase elementModel = action.Element;
            if (!Elements.ContainsKey(elementModel) || !(elementModel is BuildingElementBase))
            {
                return 0f;
            }
            BuildingElementBase buildingModel = elementModel as BuildingElementBase;
            BuildingElementView buildingView = Elements[buildingModel] as BuildingElementView;
            if (buildingView == null)
            {
                return 0f;
            }
            if (action.Damage + action.CritDamage > 0)
            {
                if (elementModel.Category == "building" || elementModel.Category == "defence_building" 
                    || elementModel.Category == "fence")
                {
                    buildingView.ParticlesHit();
                }

                ScoreRecord record = buildingModel.Scores[ActionType.GetDamage];
                ShowDamage(record.CellId, action.Damage, action.CritDamage, Model.ScoresHandler.GetColor("damage_buildings"), elementModel.Center, "damage");
                buildingView.SetDamage(action.Damage + action.CritDamage);
                Elements[elementModel].Activate(this, "Damage");
                OnGetDamage(action.Damage);
            }
            return 0f;
        }

        float ActionCreateEffect(ActionRecord action)
        {
            ElementBase elementModel = action.Element;
            if (Elements.ContainsKey(elementModel))
            {
                Elements[elementModel].CreateEffect(action.ElementEffect);
            }
            return 0f;
        }

        /// <summary>
        /// Shows any DestroyEffect score once. If the effect destroys its element,
        /// "invisible_destroy" removes the view through the plain path ("nothing" for
        /// geomancer_effect, "destroy" otherwise), while any other effect goes through effect
        /// removal. If it does not, only the effect is removed and the view stays.
        /// </summary>
        float ActionDestroyEffect(ActionRecord action)
        {
            float delay = 0f; 
            ElementBase elementModel = action.Element;
            if (Elements.ContainsKey(elementModel))
            {
                if (elementModel.Scores.ContainsKey(ActionType.DestroyEffect))
                {
                    ShowScore(elementModel.Scores[ActionType.DestroyEffect]);
                    elementModel.Scores.Remove(ActionType.DestroyEffect);
                }

                if (action.ActionEffect == ActionType.Destroy)
                {
                    if (action.ElementEffect.Id == "invisible_destroy")
                    {
                        DestroyElementView(elementModel, action, elementModel.Id == "geomancer_effect" ? "nothing" : "destroy");
                    }
                    else
                    {
                        DestroyElementView(elementModel, action, action.AnimationEffect, true);
                    }
                }
                else
                {
                    Elements[elementModel].DestroyEffect(action.ElementEffect, action.ActionEffect);
                }
            }
            return delay;
        }

        /// <summary>
        /// Plays one timeline as a chain of coroutines: wait a frame plus time, run and remove the
        /// first action, then start a new coroutine for the rest with the start-time gap. Actions
        /// at 0.2 s and 0.5 s run at 0.2 s and 0.3 s later. After the last action, its duration
        /// plus the handler's return elapses before _processedElementsCount drops by one. The list
        /// must not be empty.
        /// </summary>
        public IEnumerator AnimateActions(List<ActionRecord> elementActions, float time = 0)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(time);

            ActionRecord currentAction = elementActions.First();
            elementActions.Remove(currentAction);
            float timeWait = 0;

            if (_actionAnimat.ContainsKey(currentAction.Type))
            {
                timeWait = _actionAnimat[currentAction.Type](currentAction);
            }

            if (elementActions.Count > 0)
            {
                // Gaps are rounded to milliseconds and clamped at zero, so an action whose start
                // time is earlier than the previous one runs without waiting.
                var dur = ((float)Math.Round(elementActions.First().StartTime - currentAction.StartTime, 3));
                dur = Mathf.Max(0, dur);
                StartCoroutine(AnimateActions(elementActions, dur));
            }
            else
            {
                if (currentAction.Duration == 0)
                {
                    // A zero-length last action still holds its timeline for 0.3 s plus the
                    // handler's return before the count drops.
                    timeWait += 0.3f;
                }
				_timers.Add(Timer.Create(currentAction.Duration + timeWait, () =>
							{
					_processedElementsCount--;
				}));
            }
        }

        private IEnumerator PlaySoundYell(float waitTime)
        {
            if (waitTime != 0)
            {
                yield return new WaitForSeconds(waitTime);
            }
            _stateManager.SoundManager.PlayFxSound("tutorial_pirates_yell", ChannelType.Center, LoopType.None);
        }

        /// <summary>
        /// Plays one model iteration record. It notifies the tutorial conversation after the first
        /// turn, builds timelines, starts one AnimateActions per element, booster and interaction
        /// timeline, and polls until all have finished before firing OnFinishAnimation and calling
        /// Model.CheckGameover. Non-visual bots stop right after the timelines are built.
        /// </summary>
        IEnumerator AnimateMatch3(List<ActionRecord> record)
        {
            if (Model.SpentSteps > 0 && _stateManager.Display.CurrentConversationController != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("turn_made");
            }

            _processedElementsCount = 0;
            yield return new WaitForEndOfFrame();
            CreateFallingView(record);
            yield return new WaitForEndOfFrame();
            if (_useBot && !_visualBot)
            {
                yield break;
            }
            int sumElements = Model.GetMatchElementsCount();
            // Growth ratio: 20 elements before and 70 now gives (70 − 20) / 20 = 2.5. Above 2, in
            // a live PvP battle or a replayed battle, the yell sound plays after 1 s.
            percentNew = (sumElements - _prevSumElement)/(float) _prevSumElement;
            
            _prevSumElement = sumElements;
			if (Model.BattleType != GameTypes.PvEBattle && percentNew > 2f)
			{
			    if (_isReplayGame && Model.BattleType == GameTypes.ReplayBattle || 
			        (!_isReplayGame && Model.BattleType == GameTypes.PvpBattle))
			    {
			        StartCoroutine(PlaySoundYell(1f));
			    }
			}
            
            foreach (var timeRec in _timeline)
            {
                // The count is raised before each coroutine starts, and each chain's first wait is
                // its timeline's first start time, so every record keeps its offset from the start
                // of the iteration.
                _processedElementsCount++;
                StartCoroutine(AnimateActions(timeRec.Value, timeRec.Value.First().StartTime));
            }
            foreach (var timeRec in _timelineBoosters)
            {
                _processedElementsCount++;
                StartCoroutine(AnimateActions(timeRec.Value, timeRec.Value.First().StartTime));
            }
            foreach (var timeRec in _timelineInteractions)
            {
                _processedElementsCount++;
                StartCoroutine(AnimateActions(timeRec.Value, timeRec.Value.First().StartTime));
            }

            while (_processedElementsCount > 0)
            {
                yield return new WaitForFixedUpdate();
            }
            if (OnFinishAnimation != null)
            {
                OnFinishAnimation();

            }
            Model.CheckGameover();

        }

        /// <summary>
        /// Moves both selected views to each other's cells; with isReverse the targets swap,
        /// sending them back. Only the forward leg shows the drag effect, and both legs play the
        /// swap sound. Nothing happens if either view is missing.
        /// </summary>
        private void AnimateExchange(float time, bool spring = false, bool isReverse = false)
        {        
            if (_selected == null || _otherSelected == null)
            {
                return;
            }

            int selectedCell = !isReverse ? _otherSelectedCellId : _selectedCellId;
            int otherSelectedCell = !isReverse ? _selectedCellId : _otherSelectedCellId;

            CellControllerEffects.HideSelectCell();

            if (!isReverse)
            {
                CellControllerEffects.ShowDragEffect(otherSelectedCell, selectedCell);
            }

            _selected.ExchangeWith(selectedCell, otherSelectedCell, time, isCombinationsShow: IsCombinationsShow, spring: spring);
            _otherSelected.ExchangeWith(otherSelectedCell, selectedCell, time, isCombinationsShow: IsCombinationsShow, spring: spring);
            _stateManager.SoundManager.PlayFxSound("basic_swap", ChannelType.Center, LoopType.None);
        }

        /// <summary>
        /// Shows the cross sprite on cells whose model effect is "cross" and hides it on all other
        /// cells; after a game over every cell's sprite is hidden.
        /// </summary>
        private void SetEffectsToCells()
        {
            foreach (CellView cell in Cells)
            {
                if (cell.Model != null && cell.Model.AnimationEffect == "cross" && !IsGameOver)
                {
                    cell.EffectSprite.sprite = cell.CrossSprite;
                    cell.EffectSprite.enabled = true;
                }
                else
                {
                    cell.EffectSprite.enabled = false;
                }
            }
        }

        /// <summary>
        /// Old views spiral into the field centre and are destroyed on arrival. Each one is
        /// detached from its model and removed from Elements at once, so new views for the same
        /// models can be created while the old ones are still flying. The delay grows with distance
        /// and order: the third item, 400 units away, waits (0.5 + 0.01) × 0.5 = 0.255 s.
        /// </summary>
        void AnimateReshuffleStart(RebuildParams rebuildParams)
        {
            int i = 0;
            ContentView view = _stateManager.Views.ContentsView["fx_reshuffle"];
            var rs = AssetManager.LoadAsset(view.Prefab, view.Path, view.Extension, view.Source, typeof(GameObject), obj => { });
            GameObject reshufflePrefab = rs as GameObject;
            GameObject go = NGUITools.AddChild(CenterOfField, reshufflePrefab);
            AnimationView animView = go.GetComponent<AnimationView>();
            animView.Init(_stateManager, null);
            animView.Play();

            _stateManager.SoundManager.PlayFxSound("booster_mix", ChannelType.Center, LoopType.None);

            foreach (var elementModel in rebuildParams.OldRecord)
            {
                var view1 = Elements[elementModel];
                view1.ResetTweens();
                view1.StopAllCoroutines();
                view1.IsUpdateSortingOrder = false;
                view1.SetSortingOrder(1000);
                GameObject spiral = NGUITools.AddChild(ElementsRoot, _fxSpiral);
                ReshuffleItemView reshufle = spiral.GetComponent<ReshuffleItemView>();
                reshufle.gameObject.transform.localPosition = _centerTransform.localPosition;
                reshufle.AngleSpeed = 12f;
                reshufle.Delay = ((_centerTransform.localPosition - view1.transform.localPosition).magnitude / 800f + i * 0.005f) * .5f;
                i++;
                reshufle.Duration = ExchangeTime;
                reshufle.ElemetGamePosition = view1.transform.localPosition - _centerTransform.localPosition;
                reshufle.OnAnimated += sender =>
                {
                    var selectedElement = sender.Element.GetComponent<ElementView>();
                    selectedElement.OnClicked -= OnElementClicked;
                    selectedElement.OnDragged -= OnCellDragged;
                    selectedElement.DoDestroy();
                    sender.DeleyedDestroy();
                    
                };
                view1.RemoveModel();
                Elements.Remove(elementModel);
                reshufle.Init(view1.transform);
                reshufle.Play();
            }

            StartCoroutine(AnimateReshuffleProcess(rebuildParams));
        }

        /// <summary>
        /// After 0.25 s, builds hidden views for the new layout and parks them 10000 units below
        /// the field; after another 0.35 s, starts their flights from the last element to the
        /// first.
        /// </summary>
        IEnumerator AnimateReshuffleProcess(RebuildParams rebuildParams)
        {
            yield return new WaitForSeconds(0.25f);

            // Set to the number of new elements; each landing subtracts one. Because the field is
            // static, all FieldView instances share this count.
            _reshuffleCounter = rebuildParams.NewRecord.Count;
            
            foreach (var elementModel in rebuildParams.NewRecord)
            {
                InitElementView(elementModel, elementModel.Cell.Id, false, false);
                ElementView view = Elements[elementModel];
                // Keeps the freshly built views out of sight until AnimateReshuffleItem moves each
                // one to the centre.
                view.transform.localPosition = Vector3.down * 10000;
            }
            yield return new WaitForSeconds(0.35f);
            for (int i = rebuildParams.NewRecord.Count - 1; i >= 0; i--)
            {
                ElementBase elementModel = rebuildParams.NewRecord[i];
                StartCoroutine(AnimateReshuffleItem(elementModel));
            }
        }

        IEnumerator AnimateReshuffleItem(ElementBase elementModel)
        {
            ElementView elementView = Elements[elementModel];
            // Nearer cells wait longer: distance 0 gives (1.1 − 0) × 0.5 = 0.55 s, and distance
            // 400 gives (1.1 − 0.5) × 0.5 = 0.3 s. The power of 1 leaves the ratio unchanged.
            float delay = (1.1f - Mathf.Pow((_centerTransform.localPosition - ElementView.TransformIndexToPosition(elementView.Model.Cell.Id)).magnitude / 800f, 1f)) * 0.5f;
            yield return new WaitForSeconds(delay);
            elementView.IsUpdateSortingOrder = false;
            elementView.SetSortingOrder(1000);
            elementView.transform.localPosition = _centerTransform.localPosition;
            GameObject spiral = NGUITools.AddChild(ElementsRoot, _fxSpiral);
            ReshuffleItemView reshufle = spiral.GetComponent<ReshuffleItemView>();
            reshufle.AngleSpeed = 12f;
            reshufle.Delay = 0;
            reshufle.Duration = ExchangeTime;
            reshufle.ElemetGamePosition = ElementView.TransformIndexToPosition(elementView.Model.Cell.Id) - _centerTransform.localPosition;
            reshufle.gameObject.transform.localPosition = _centerTransform.localPosition;
            const float oneStep = .015f;
            // Pre-rotation of (0.15 + 0.015) / 0.015 × 12 + 90 = 222 degrees, applied to
            // CenterPoint, with the opposite rotation applied to ElementPlace.
            float angle = (reshufle.Duration + oneStep)/(oneStep) * Mathf.Abs(reshufle.AngleSpeed) + 90;
            reshufle.CenterPoint.Rotate(new Vector3(0,0,1), angle);
            reshufle.ElementPlace.Rotate(new Vector3(0,0,1), -angle);
            reshufle.OnAnimated += sender =>
            {

                // On landing, the element returns under ElementsRoot at its cell with no rotation,
                // and its row-based sorting is restored; a row value of 3 gives order 600.
                sender.Element.parent = ElementsRoot.transform;
                var newElement = sender.Element.GetComponent<ElementView>();
                sender.Element.localPosition = ElementView.TransformIndexToPosition(newElement.Model.Cell.Id);
                sender.Element.localRotation = new Quaternion();
                newElement.IsUpdateSortingOrder = true;
                var value = ElementView.GetRowPosition(newElement.transform.localPosition);
                newElement.SetSortingOrder((int)(SpriteOffset * value));
                newElement.TeleportEndInAnimation();
                sender.DeleyedDestroy();

                _reshuffleCounter--;
                if (_reshuffleCounter == 0)
                {
                    Model.CheckGameover();
                }

            };
            reshufle.Init(Elements[elementModel].transform, true);
            reshufle.Play();
            // "Show" is played one frame after the flight starts.
            yield return new WaitForEndOfFrame();
			elementView.PlayAnyState("Show");
        }

        /// <summary>
        /// Non-zero points go to ScoreChanged and, when a "score" task exists, to the first such
        /// task; both require a ScoreChanged subscriber. A floating label appears only for non-zero
        /// points on a real cell, that is, when CellId is not -1.
        /// </summary>
        public void ShowScore(ScoreRecord scoreRecord)
        {
            if (scoreRecord.Points != 0 && ScoreChanged != null)
            {
                ScoreChanged(scoreRecord);
                var tasks = Model.TasksExist("score");
                if (TaskChanged != null && tasks.Count > 0)
                {
                    TaskChanged(tasks[0].Id, scoreRecord.Points);
                }
            }
            if (scoreRecord.Points == 0 || scoreRecord.CellId == -1)
            {
                return;
            }
            CellControllerEffects.ShowScore(scoreRecord.CellId, scoreRecord.Points, scoreRecord.Color, scoreRecord.Shift);
        }

        /// <summary>
        /// No label is shown for zero damage or for cell -1; crit and shift are passed on to the
        /// cell effects.
        /// </summary>
        public void ShowDamage(int id, int damage, int crit, int[] color, float[] shift, string type = "")
        {
            if (damage == 0 || id == -1)
            {
                return;
            }
            CellControllerEffects.ShowDamage(damage, crit, id, shift);
        }

        /// <summary>
        /// The model's match runs as a coroutine on this view, so StopFieldCoroutines stops it
        /// along with the view's own coroutines.
        /// </summary>
        public void GameMatch3Request(int moveCost = 1)
        {
            StartCoroutine(Model.GameMatch3(moveCost));
        }

        /// <summary>
        /// Starts two timers: after 0.2 s, the tutorial highlight and hand for the current
        /// spent-step count; after 20 s, a hint move. Both skip while input is locked. Timers are
        /// created only while _showCombinationsTimer is null, and it is reset only in OnGameOver,
        /// so after the first call later calls return until a game over.
        /// </summary>
        void ShowCombination()
        {
            if (_showCombinationsTimer != null || IsGameOver)
            {
                return;
            }
            if (_useBot && !_visualBot)
            {
                return;
            }

            // Tutorial highlight
            _showHighlightTimer = new Timer(0.2f, () =>
            {
                if (!ControlEnabled || _highlightActive)
                {
                    return;
                }

                var steps = Model.SpentSteps;
                if (Model.IsTutorialActive && !_highlightActive && Model.BattleView.HighlightCells.ContainsKey(steps.ToString()))
                {
                    // Stored in _prevIndex, so OnStartTurn can switch these cells off on the next
                    // turn.
                    _highlightActive = true;
                    _prevIndex = steps;
                    foreach (object cell in Model.BattleView.HighlightCells[steps.ToString()] as List<object>)
                    {
                        int index = Convert.ToInt32(cell);
                        CellControllerEffects.SetHighlighted(index, true, Color.white, false, false);
                    }
                }

                // unlock two cell animation 
                if (Model.IsTutorialActive && Model.BattleView.TutorialUnlockCells.ContainsKey(steps.ToString()))
                {
                    var cells = Model.BattleView.TutorialUnlockCells[steps.ToString()] as List<object>;
                    // The tutorial hand plays only when exactly two cells are listed.
                    if (cells != null && cells.Count == 2)
                    {
                        GameObject handGO = _stateManager.Display.AddChild(ElementsRoot, "fx_tutorial_hand", false);
                        var animation = handGO.GetComponent<AnimationView>();
                        animation.Init(_stateManager, new Dictionary<string, object> {{"cells", cells}, {"field_view", this}});
                        animation.Play();
                    }
                }
            }, false);

            _showCombinationsTimer = new Timer(20f, () =>
            {
                if (!ControlEnabled)
                {
                    return;
                }
                
                if (!IsCombinationsShow)
                {
                    // Hint: a random available chain is chosen. Its two swap ends play a hint
                    // toward each other, and every cell of the chain plays "ActivateHint". The
                    // hint is skipped when the source element has no view.
                    var chains = Model.CheckFieldAvailable();
                    if (chains.Count > 0)
                    {
                        int number = Random.Range(0, chains.Count);
                        if (!Elements.ContainsKey(Model[chains[number].CellFrom].Element))
                        {
                            return;
                        }
                        ElementView from = Elements[Model[chains[number].CellFrom].Element];
                        ElementView to = Elements[Model[chains[number].CellTo].Element];

                        from.HintAnimation(chains[number].CellFrom, chains[number].CellTo);
                        to.HintAnimation(chains[number].CellTo, chains[number].CellFrom);

                        foreach (var cell in chains[number].Cells)
                        {
                            Elements[Model[cell].Element].Activate(this, "ActivateHint");
                        }

                        _stateManager.SoundManager.PlayFxSound("basic_hint", ChannelType.Center, LoopType.None);
                    }
                }
            }, false);
        }

        private void AttachEvents()
        {
            Model.Event.Attach(Model.Match3MapEvent.createMap, OnMapCreated, "*FieldView -> AttachEvents");
            Model.Event.Attach(Model.Match3MapEvent.exchangeStep, OnExchangeStep, "*FieldView -> AttachEvents");
            Model.Event.Attach(Model.Match3MapEvent.showIterationsRecord, OnShowIterationRecord, "*FieldView -> AttachEvents");
            Model.Event.Attach(Model.Match3MapEvent.gameover, OnGameOver, "*FieldView -> AttachEvents");
            Model.Event.Attach(Model.Match3MapEvent.rebuild, OnRebuild, "*FieldView -> AttachEvents");
            Model.Event.Attach(Model.Match3MapEvent.startTurn, OnStartTurn, "*FieldView -> AttachEvents");
            Model.Event.Attach(Model.Match3MapEvent.endTurn, OnEndTurn, "*FieldView -> AttachEvents");
            Model.Event.Attach(Model.Match3MapEvent.continueGame, OnContinueGame, "*FieldView -> AttachEvents");
            Model.Event.Attach(Model.Match3MapEvent.timerTick, OnTimerTick, "*FieldView -> AttachEvents");
        }

        /// <summary>
        /// Mirrors AttachEvents and also clears the phrase, score and task callbacks. Because
        /// OnPhraseSend is static, clearing it here removes its subscribers for every field.
        /// </summary>
        private void DetachEvents()
        {
            Model.Event.Detach(Model.Match3MapEvent.createMap, OnMapCreated);
            Model.Event.Detach(Model.Match3MapEvent.exchangeStep, OnExchangeStep);
            Model.Event.Detach(Model.Match3MapEvent.showIterationsRecord, OnShowIterationRecord);
            Model.Event.Detach(Model.Match3MapEvent.gameover, OnGameOver);
            Model.Event.Detach(Model.Match3MapEvent.rebuild, OnRebuild);
            Model.Event.Detach(Model.Match3MapEvent.startTurn, OnStartTurn);
            Model.Event.Detach(Model.Match3MapEvent.endTurn, OnEndTurn);
            Model.Event.Detach(Model.Match3MapEvent.continueGame, OnContinueGame);
            Model.Event.Detach(Model.Match3MapEvent.timerTick, OnTimerTick);

            OnPhraseSend = null;
            ScoreChanged = null;
            TaskChanged = null;
        }

        /// <summary>
        /// Feeds input whenever control is free. A bot takes the available chain with the largest
        /// first value in Cells, the earlier chain on a tie, and either drags it visibly or
        /// processes it directly. A replay consumes one recorded entry per allowed frame; when
        /// entries run out, OnReplayFinish fires and input stays locked.
        /// </summary>
        public void Update()
        {
            if (ControlEnabled)
            {
                if (_useBot)
                {
                    var chains = Model.CheckFieldAvailable();
                    if (chains.Count > 0)
                    {
                        int maxScore = -1;
                        ChainAvailable chain = null;
                        foreach (var availChain in chains)
                        {
                            // The first chain always wins the first comparison, because maxScore
                            // starts at -1.
                            if (availChain.Cells[0] > maxScore)
                            {
                                maxScore = availChain.Cells[0];
                                chain = availChain;
                            }
                        }
                        if (chain != null)
                        {
                            if (_visualBot)
                            {
                                OnCellDragged(Elements[Model[chain.CellFrom].Element], chain.CellTo);
                            }
                            else
                            {
                                Model.ProcessingActions(chain.CellFrom, chain.CellTo);
                            }
                        }
                    }
                }
                else if (_isReplayGame)
                {
                    if (_replay != null && _replay.Count > 0)
                    {
                        // Only the first key of each entry is read: {"move": [12, 20]} drags the
                        // element at cell 12 toward cell 20, "phrase" sends text through
                        // OnPhraseSend, "stars" is dropped, and any other key is treated as a
                        // booster id.
                        var turn = (Dictionary<string, object>)_replay.First();
                        var pairKv = turn.First();
                        if (pairKv.Key == "move")
                        {
                            _replayDelay = 0;
                            var baseParams = (List<object>)pairKv.Value;                       
                            // Convert.ToInt32 accepts whichever boxed numeric type the recorded
                            // data holds.
                            var cell1 = Convert.ToInt32(baseParams[0]);
                            var cell2 = Convert.ToInt32(baseParams[1]);
                            OnCellDragged(Elements[Model[cell1].Element], cell2);
                        }
                        else if (pairKv.Key == "phrase")
                        {
                            _replayDelay = 0;
                            var baseParams = (List<object>)pairKv.Value;
                            InProcess = true;
                            if (OnPhraseSend != null)
                            {
                                OnPhraseSend(baseParams[0].ToString());
                            }
                        }
                        else if(pairKv.Key == "stars")
                        {

                        }
                        else
                        {
                            var cells = (List<object>)pairKv.Value;
                            RawNode rawNodeBoosters = _stateManager.Player.Match3Repository.GetNode("boosters");
                            RawNode rawNodeBooster = rawNodeBoosters.GetNode(pairKv.Key);

                            // Input is locked straight away. The booster animation starts after
                            // the delay, and FinishedReplayBooster decides when input is released.
                            _replayTimer = Timer.Create(_replayDelay, () =>
                            {
                                _replayDelay = 0;
                                var firstName = _userInfo != null ? _userInfo.Name : string.Empty;
								var lastName = _userInfo != null ? _userInfo.Name : string.Empty;
								if (_isTutorial)
								{
                                    firstName = Localization.Get("character_name-angry_neeson52");
									lastName = string.Empty;
                                }
								GameObject fx = _stateManager.Display.LoadPrefab("fx_use_replay_booster", false);
								AnimationView efxUsedBooster = NGUITools.AddChild(ElementsRoot, fx).GetComponent<AnimationView>();
								efxUsedBooster.OnFinished += FinishedReplayBooster;
								efxUsedBooster.Init(_stateManager, new Dictionary<string, object>
								{
									{ "booster_id", pairKv.Key },
									{ "booster_node", rawNodeBooster},
									{ "cells", cells },
									{ "first_name", firstName },
									{ "last_name", lastName }
                                });
                                efxUsedBooster.Play();
                            });
                            InProcess = true;
                        }
                        _replay.Remove(turn);
                    }
                    else
                    {
                        if (OnReplayFinish != null)
                        {
                            OnReplayFinish();
                        }
                        InProcess = true;
                    }
                }
            } 
        }

        /// <summary>
        /// Builds the replayed booster from its node and sets the delay before the next booster.
        /// With an animation view, no cells activate it after 2 s, cells starting with -1 release
        /// input without activating it, and any other cells are clicked by emulation. Without an
        /// animation view, input stays locked.
        /// </summary>
        private void FinishedReplayBooster(AnimationView sender)
        {
            var animation = sender as UseReplayBoosterAnimationView;
            BoosterMatch3 booster = (BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3),
                animation.RawNodeBooster.GetString("type"), Model,
                animation.BoosterId, animation.RawNodeBooster, Model.User);

            BoosterMatch3View boosterView = _stateManager.Views.Match3View.BoosterMatch3View[animation.BoosterId];
            _replayDelay = boosterView.DelayAfterUse;
            if (!string.IsNullOrEmpty(boosterView.Animation))
            {
                ContentView view = _stateManager.Views.ContentsView[boosterView.Animation];
                var rs = AssetManager.LoadAsset(view.Prefab, view.Path, view.Extension, view.Source, typeof(GameObject), obj => { });
                GameObject animationPrefab = rs as GameObject;
                UiBoosterAnimationView uiAnimation = NGUITools.AddChild(gameObject, animationPrefab).GetComponent<UiBoosterAnimationView>();
                List<int> cells = new List<int>();
                foreach (object num in animation.Cells)
                {
                    cells.Add(Convert.ToInt32(num));
                }
                uiAnimation.Init(_stateManager, booster, Model, this);
                if (cells.Count == 0)
                {
                    InProcess = true;
                    StartCoroutine(DelayedActivateFx(uiAnimation));
                }
                else if (cells[0] != -1)
                {
                    InProcess = true;
                    StartCoroutine(EmulateClick(uiAnimation, cells));
                }
                else
                {
                    InProcess = false;
                }
            }
            else
            {
                InProcess = true;
            }
        }

        private IEnumerator DelayedActivateFx(UiBoosterAnimationView fx)
        {
            yield return new WaitForSeconds(2);
            fx.OnActivateBooster();
        }

        /// <summary>
        /// After 1 s, replaces the booster's targets with the recorded cells; 1 s later it
        /// activates the booster.
        /// </summary>
        private IEnumerator EmulateClick(UiBoosterAnimationView fx, List<int> newCells)
        {
            yield return new WaitForSeconds(1);
            fx.TargetCells.Clear();
            foreach (var newCell in newCells)
            {
                fx.ClickedCell(newCell, true);
            }
            yield return new WaitForSeconds(1);
            fx.OnActivateBooster();
        }

        /// <summary>
        /// Teardown entry: stops atmosphere sounds, destroys cell effects, stops coroutines and
        /// timers, and resets cameras. If the object is active, it also destroys the element views,
        /// removes this field's pool and destroys the GameObject, which leads Unity to call
        /// OnDestroy for the rest; if the object is inactive, the GameObject is left in place.
        /// </summary>
        public void DoDestroy()
        {
            if (_soundAtmosphere != null)
            {
                foreach (string s in _soundAtmosphere)
                {
                    _stateManager.SoundManager.StopSoundAtmosphere(s);
                }
            }

            
            if (CellControllerEffects != null)
            {
                CellControllerEffects.Destroy();
            }
            CellControllerEffects = null;
            StopFieldCoroutines();
            ResetCameras(_stateManager);
            if (gameObject.activeInHierarchy)
            {
                DeleyedDestroyCorutine();
            }
        }

        private void DeleyedDestroyCorutine()
        {
            // Iterates a copy of the values, so the loop is unaffected if Elements changes
            // meanwhile; each view is muted before it is destroyed.
            var values = Elements.Values.ToList();
            foreach (var eView in values)
            {
                if (eView == null)
                {
                    continue;
                }
                eView.IsPlaySound = false;
                eView.DoDestroy();
                eView.gameObject.SetActive(false);
            }
            
            if (PrefabPool.Instance != null)
            {
                PrefabPool.Instance.RemoveItemPool("FieldView" + _currentFieldId);
            }
            Pool = null;
            Destroy(gameObject);
        }

        /// <summary>
        /// Unity teardown: clears every callback, the element and building atlases, the timers, the
        /// model events, the jubilation helper and the view maps, then drops the model.
        /// DetachEvents runs only while Model is set, and Model is cleared at the end.
        /// </summary>
        void OnDestroy()
        {
            ResetCameras(_stateManager);

            OnPhraseSend = null;
            
            OnFinishAnimation = null;
            OnAllElementsInited = null;
            OnVictoryAnimation = null;
            OnVictoryStartAnimation = null;
            OnSetElementsEnd = null;
            OnReplayFinish = null;

            ScoreChanged = null;
            PvpScoreChanged = null;
            OnGetDamage = null;
            TaskChanged = null;
            OnBuildingDestroy = null;
            OnElementsDestroy = null;
            AnimateDestroyBuildingAction = null;

            if (_stateManager != null && _stateManager.Display != null)
            {
                _stateManager.Display.BatchController.DestroyAtlases("elements");
                _stateManager.Display.BatchController.DestroyAtlases("buildings");
            }

            _cachedObjects.Clear();
            _cachedObjects = null;

            StopFieldCoroutines();
            if (_showCombinationsTimer != null)
            {
                _showCombinationsTimer.Dispose();
            }
            if (_highlightTimer != null)
            {
                _highlightTimer.Dispose();
            }
            _highlightTimer = null;
            if (_showHighlightTimer != null)
            {
                _showHighlightTimer.Dispose();
            }
            _showHighlightTimer = null;

            if (Model != null)
            {
                DetachEvents();
            }
            if (_jubilation != null)
            {
                _jubilation.Destroy();
            }
            _jubilation = null;
            Elements.Clear();
            Boosters.Clear();
            _timeline.Clear();
            _timelineBoosters.Clear();

            Model = null;
        }

        private List<object> _cachedObjects = new List<object>();

        /// <summary>
        /// StopAllCoroutines covers the match, victory and reshuffle chains and the model's
        /// GameMatch3 started on this view; timers in _timers are disposed and the list is emptied.
        /// </summary>
        private void StopFieldCoroutines()
        {
            StopAllCoroutines();

            if (_timers == null)
            {
                return;
            }
            foreach (var timer in _timers)
            {
                timer.Dispose();
            }
            _timers.Clear();
        }
        
        /// <summary>
        /// On mobile, centres the field vertically in portrait, adds the background's
        /// per-orientation shift and sizes the cameras; in landscape only the shift applies.
        /// Desktop uses a fixed position. If Match3Map.Height were 9, FIELD_HEIGHT would be 9 × 140
        /// / 2 + 250 = 880; on a 1920 px tall screen maxY is 960 and centerY 80, so in portrait the
        /// root goes to y = -80 before the shift.
        /// </summary>
        public void OnChangeOrientation(StateManager stateManager, BackgroundView backgroundView)
        {
            float FIELD_HEIGHT = Match3Map.Height * CellSize / 2;
            const float DELTA = 500f;
            float topBorder = 0;

            FIELD_HEIGHT += DELTA / 2;
            float height = ScreenInfo.GetPixelScreenSizes().y;
            float maxY = topBorder + height / 2;
            float centerY = maxY - FIELD_HEIGHT;
            
            if (ScreenInfo.IsMobile)
            {
                Vector3 pos = new Vector3(0, !ScreenInfo.IsHorizontal? -centerY : 0, 0);
                pos += !ScreenInfo.IsHorizontal ? backgroundView.FieldShiftVertical : backgroundView.FieldShiftHorizontal; 
                Root.transform.localPosition = pos;
                SetupCameras(stateManager, backgroundView);
            }
            else
            {
                Root.transform.localPosition = new Vector3(100f, -90f, 0);
            }
        }

        void SetupCameras(StateManager stateManager, BackgroundView backgroundView)
        {
            if (!ScreenInfo.IsMobile)
            {
                return;
            }

            SetCameraSize(stateManager.Display.GameCamera, backgroundView);
            SetCameraSize(stateManager.Display.BackgroundCamera, backgroundView);
            SetCameraSize(stateManager.Display.EffectsCamera, backgroundView);
            SetCameraSize(stateManager.Display.Match3UICamera, backgroundView);
        }

        void SetCameraSize(Camera cam, BackgroundView backgroundView)
        {
            cam.orthographicSize = !ScreenInfo.IsHorizontal ? backgroundView.CameraSizeVertical : backgroundView.CameraSizeHorizontal;
        }

        /// <summary>
        /// Puts every camera back to size 1 on mobile; on desktop it does nothing, since
        /// SetupCameras never changes the cameras there.
        /// </summary>
        void ResetCameras(StateManager stateManager)
        {
            if (!ScreenInfo.IsMobile)
            {
                return;
            }
            
            if (stateManager != null && stateManager.Display != null)
            {
                stateManager.Display.GameCamera.orthographicSize = 1f;
                stateManager.Display.BackgroundCamera.orthographicSize = 1f;
                stateManager.Display.EffectsCamera.orthographicSize = 1f;
                stateManager.Display.Match3UICamera.orthographicSize = 1f;
            }
        }
    }
}
