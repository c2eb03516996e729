/*
 * Holds the state of one match-3 battle board and runs its turns. The constructor builds an empty
 * grid of Match3Cell objects and their neighbour links. Create fills the grid and plays a first
 * free turn. A swap of two cells is checked by ProcessingActions; GameMatch3 then spends the move
 * and runs Match3Cycle. Match3Cycle harvests chains, lets elements iterate and shifts elements
 * down until the board settles, then runs the per-step phase once for elements, cooldowns,
 * infections and boosters. Afterwards the view gets the action record or, headless, CheckGameover
 * picks the next turn, a reshuffle or the end of the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Assets.game.logger;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using Assets.game.match3.model.skinnerBox;
using Assets.game.modelsView.match3.tasks;
using Assets.game.models.tasks;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.modelsView.pve_maps.zones.battles.complexity;
using Assets.game.stateManager;
using Assets.game.views.Widgets.UiPvpResourceView;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using fastJSON;
using UnityEngine;
using UniLinq;
using Random = assets.framework.models.randoms.Random;

namespace Assets.game.match3.model
{
    public partial class Match3Map : ModelBase, IDisposable
    {
        /// <summary>
        /// Speed given to newly spawned elements; ResetSpeed and ResetFieldStates restore it.
        /// </summary>
        public const int StartSpeed = 0;

        /// <summary>
        /// Board size; Initialization numbers cells row by row, so with 8 columns and 9 rows the
        /// ids run 0 to 71 and id = row * Width + col, e.g. id 19 is row 2, column 3.
        /// </summary>
        public static int Width = 8;
        public static int Height = 9;

        /// <summary>
        /// Parses the id as an int and reads _fieldCells, so a non-numeric id throws
        /// FormatException and an unknown one KeyNotFoundException.
        /// </summary>
        public Match3Cell this[string id] // перезагрузка оператора
        {
            get
            {
                return (Match3Cell) _fieldCells[int.Parse(id)];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
            }
        }

        /// <summary>
        /// Main lookup used throughout; every id stored in a link array other than -1 has an entry
        /// here.
        /// </summary>
        public Match3Cell this[int id] // перезагрузка оператора
        {
            get { return (Match3Cell)_fieldCells[id]; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
            }
        }

        /// <summary>
        /// Registers the cell twice: as a ModelBase child under its invariant-culture id string and
        /// in _fieldCells for typed int lookup. Dispose undoes both, and a duplicate id makes
        /// Dictionary.Add throw.
        /// </summary>
        public void Add(int id, Match3Cell cell)
        {
            AddChild(id.ToString(CultureInfo.InvariantCulture), cell, true);
            _fieldCells.Add(id, cell);
        }

        protected readonly Dictionary<int, Match3Cell> _fieldCells;

        /// <summary>
        /// False only while BattleView.Boosters offers ui_free_add_moves or ui_free_add_time, as
        /// set in Initialization.
        /// </summary>
        public bool IsUsedFreeBooster;
        public int CountUsedPayAddMovesBooster;

        /// <summary>
        /// Log of element moves for the view. ShiftDownMapIteration writes to it and
        /// ChangeElementInRecord patches it; Create and CheckGameover clear it.
        /// </summary>
        public Match3MapActionsRecord Record;

        private Match3MapTuner _tuner;
        public Player User { get; private set; }

        private readonly List<TaskModel> _tasks = new List<TaskModel>();
        private TasksMatch3View _tasksView;

        /// <summary>
        /// Backing text for the integer properties below. Each holds the value minus
        /// StateManager.IntRandom as decimal text.
        /// </summary>
        private string _scoreSig;
        private string _score;
        private string _steps;
        private string _globalDamageModifer;
        private string _spentSteps;

        /// <summary>
        /// Steps value at the last dropdown spawn check in InputElement, so that check runs at most
        /// once per Steps value.
        /// </summary>
        private int _oldStep;

        public readonly RawNode Match3Repository;
        public readonly RawNode BoostersRepository;
        private readonly RawNode _scores;

        public IEnumerable<TaskModel> Tasks { get { return _tasks; } }

        public bool Visually;

        public GameTypes BattleType;
        private RawNode _elements;
        /// <summary>
        /// Index tables built in Initialization: KeysMassive[row, col] gives the cell id, Rows
        /// holds Height arrays of Width ids and Cols holds Width arrays of Height ids.
        /// </summary>
        public List<int[]> Rows;
        public List<int[]> Cols;
        public int[,] KeysMassive;
        /// <summary>
        /// Set at the end of WaitForCreate; Create returns at once when it is set, and InputElement
        /// spawns dropdowns only after it.
        /// </summary>
        protected bool _created;
        /// <summary>
        /// Set by the timer, CheckGameover, CheckGameplayAbility, GameOver, Win and Fail;
        /// ContinueWithSteps clears it. While it is set, CheckProcessAvailable returns 0 for every
        /// swap.
        /// </summary>
        private bool _gameOver;

        private bool _disposed;
        /// <summary>
        /// Lets Fail raise battleFailed once.
        /// </summary>
        private bool _isFail;

        /// <summary>
        /// AddScore raises this together with Score. The getter parses the stored text and adds
        /// StateManager.IntRandom back, returning 0 for missing or unparseable text. E.g. with
        /// IntRandom 1000, setting 5 stores "-995" and reading gives 5 while IntRandom stays the
        /// same.
        /// </summary>
        public int ScoreSig
        {
            get
            {
                int result;
                return int.TryParse(_scoreSig, out result) ? result + StateManager.IntRandom : 0;
            }
            set
            {
                _scoreSig = (value - StateManager.IntRandom).ToString();
            }
        }
        public int Score
        {
            get
            {
                int result;
                return int.TryParse(_score, out result) ? result + StateManager.IntRandom : 0;
            }
            set
            {
                _score = (value - StateManager.IntRandom).ToString();
            }
        }
        /// <summary>
        /// Remaining moves, stored the same way; GameMatch3 lowers it and AddMoves raises it.
        /// </summary>
        public int Steps
        {
            get
            {
                int result;
                return int.TryParse(_steps, out result) ? result + StateManager.IntRandom : 0;
            }
            set
            {
                _steps = (value - StateManager.IntRandom).ToString();
            }
        }
        /// <summary>
        /// Initialization sets it from BattleView.DamageModifer, never below 1.
        /// </summary>
        public int GlobalDamageModifer
        {
            get
            {
                int result;
                return int.TryParse(_globalDamageModifer, out result) ? result + StateManager.IntRandom : 0;
            }
            set
            {
                _globalDamageModifer = (value - StateManager.IntRandom).ToString();
            }
        }
        /// <summary>
        /// Moves spent so far; GameMatch3 adds each turn's cost.
        /// </summary>
        public int SpentSteps
        {
            get
            {
                int result;
                // Сделал такую запись т.к. Вернуть строку после использованния сеттера не получится. 
                return int.TryParse(_spentSteps, out result) ? result + StateManager.IntRandom : 0;
            }
            set
            {
                _spentSteps = (value - StateManager.IntRandom).ToString();
            }
        }
        /// <summary>
        /// Score thresholds. GetStarsCount counts up to the last one reached, and GetStarsPercent
        /// divides by the third.
        /// </summary>
        public IList<int> Stars { get; private set; }

        /// <summary>
        /// False after a reshuffle in CheckGameplayAbility has given up.
        /// </summary>
        public bool RebuildResult { get; private set; }

        public bool GameVictory { get; set; }

        public bool IsRain { get; set; }

        public bool IsTutorialActive { get; private set; }

        /// <summary>
        /// Pending reshuffle result. In visual mode it is cleared after the rebuild event; headless
        /// it waits for ContinueWithSteps.
        /// </summary>
        public RebuildParams RebuildResultParams { get; private set; }

        public GameTypes GameType;
        /// <summary>
        /// Dropdown mode: MaxDropdown comes from the dropdown task, _maxDropdownOnField caps
        /// dropdowns on the board, _dropdownStepsTrigger is the turn count that must be exceeded
        /// before the next spawn, and _dropdownSteps counts turns since the last spawn.
        /// </summary>
        public int MaxDropdown;
        protected int _maxDropdownOnField;
        protected int _dropdownStepsTrigger;
        protected int _dropdownSteps;

        private Timer _gameTimer;
        /// <summary>
        /// Remaining timer ticks; each tick lowers it by 1 and AddGameTimer adds to it.
        /// </summary>
        public int TimeLimit;
        protected BoardingGameBooster _boardingGameBooster;
        /// <summary>
        /// Cells of the current swap. CheckPlayerCells resets both to -1 once a chain holding one
        /// of them is processed, and ProcessLongChains uses them for the bonus direction only while
        /// either is still set.
        /// </summary>
        public int Cell1;
        public int Cell2;

        /// <summary>
        /// One entry per paid move with the swapped cell ids; GetGamelog writes it into the replay.
        /// </summary>
        private List<Dictionary<string, int[]>> _gameLog;
        private readonly RawNode _battleDescrNode;
        protected string _complexityId;

        public Match3MapEvent Match3MapEvent { get; private set; }

        public BattleView BattleView { get; private set; }

        /// <summary>
        /// Element id to the number of cells holding it, rebuilt by UpdateElementsCount;
        /// InputElement also raises the "dropdown" entry when it spawns one.
        /// </summary>
        public Dictionary<string, int> ElementsCount;
        /// <summary>
        /// Running totals per element id from HarvestElement; building ids are counted again in
        /// BuildingElementsCount.
        /// </summary>
        public Dictionary<string, int> HarvestedElementsCount;
        public Dictionary<string, int> BuildingElementsCount;

        /// <summary>
        /// Listener built on this map in Initialization; Dispose detaches it.
        /// </summary>
        public Match3MapEventListener MapEvents;

        /// <summary>
        /// Cascade multiplier for three and simple points. Match3Cycle resets it to 1, and each
        /// harvest that finds chains raises it by 1.
        /// </summary>
        protected int _scoreModifier;

        /// <summary>
        /// Gives points per score type and colours per group key, built from the player's scores
        /// node.
        /// </summary>
        public ScoresHandler ScoresHandler;
        public ElementSource ElementsGenerator { get; private set; }

        private bool _complete;

        /// <summary>
        /// Seed read in Initialization, after any tutorial reseeding in the constructor; GetGamelog
        /// writes it into the replay under the random's id.
        /// </summary>
        public int StartSeed { get; private set; }
        /// <summary>
        /// Random stream used by RemoveChains, RebuildMap, the crit roll and the spreading of crit
        /// points.
        /// </summary>
        public Random FrameworkRandom;

        public readonly StateManager StateManager;

        protected SkinnerBox _skinnerBox;

        /// <summary>
        /// Chains found during the current Match3Cycle; the skinner box receives it on each
        /// iteration.
        /// </summary>
        protected int _chainsCount;
        private WeghtProbability _critProbability;

        /// <summary>
        /// When set, the next ChainDamage call aims at this building instead of neighbouring ones
        /// and then clears the field.
        /// </summary>
        public BuildingElementBase ChainsTargetBuilding;

        /// <summary>
        /// Sent with the won and failed events.
        /// </summary>
        public CrushedBuildings CrushedBuildings { get; private set; }

        private readonly MonoBehaviour _behaviour;
        private bool _skipBehaviour;

        public List<ElementBase> BoardingElements = new List<ElementBase>();

        /// <summary>
        /// Boosters that run on each iteration, on each step and when the board settles; null
        /// entries are skipped, and ClearUsedBoosters removes used ones after a normal cycle.
        /// </summary>
        public List<BoosterMatch3> Boosters = new List<BoosterMatch3>();
        protected ThunderstormBooster _thunderstormBooster;
        /// <summary>
        /// Tutorial seed picked in the constructor, 0 otherwise; passed with the battle result.
        /// </summary>
        private int _seed;

        /// <summary>
        /// Cells that already held non-generated elements at the first fill, plus those the tuner's
        /// second pass returns; set in CreateElements.
        /// </summary>
        private List<Match3Cell> _presetCells = new List<Match3Cell>();

        /// <summary>
        /// Stores the battle context, may swap in a seeded random for tutorials, then builds the
        /// empty board through Initialization. The player and its repositories come from
        /// stateManager.Player.
        /// </summary>
        public Match3Map(GameTypes battleType, StateManager stateManager, BattleView battleView, Random random, MonoBehaviour behaviour, IList<int> stars, bool visually = true, bool isTutorial = false)
        {
            StateManager = stateManager;
            IsTutorialActive = isTutorial;
            ScoreSig = 0;
            Stars = stars;
            CrushedBuildings = new CrushedBuildings();
            Visually = visually;
            BattleView = battleView;
            BattleType = battleType;
            _battleDescrNode = BattleView.DescrNode;
            _behaviour = behaviour;

            FrameworkRandom = random;

            // For a tutorial battle with preset seeds, one seed is picked with Unity's random
            // (upper bound exclusive). A framework Random with the same id is rebuilt from it, so
            // every later FrameworkRandom draw on this map follows that seed.
            if (BattleView.NeedSeed && IsTutorialActive && BattleView.StartSeeds.Count > 0)
            {
                var value = BattleView.StartSeeds[UnityEngine.Random.RandomRange(0, BattleView.StartSeeds.Count)];
                var categoryData = new Dictionary<string, object>
                {
                    { "value", value }
                };
                var category = new RawNode(categoryData);

                var id = FrameworkRandom.Id;
                var node = StateManager.Repositories.Get("randoms").GetNode(id, '/');
                var res = new Random(id, node, category, null, null);
                FrameworkRandom = res;
                _seed = FrameworkRandom.GetSeed();
            }

            _fieldCells = new Dictionary<int, Match3Cell>();

            User = StateManager.Player;
            Match3Repository = User.Match3Repository;
            BoostersRepository = Match3Repository.GetNode("boosters", '/');
            _scores = User.Scores;

            Initialization();
        }

        protected virtual void ShowSeed()
        {
            GameLogger.Log("FrameworkRandom = " + FrameworkRandom.Id + "seed = " + FrameworkRandom.GetSeed());
        }

        protected virtual void ShowComplexityId()
        {
            GameLogger.Log("_complexityId = " + _complexityId);
        }

        /// <summary>
        /// Stops Match3Cycle from waiting for the end of a frame after each harvest, so the whole
        /// cascade finishes without a frame break.
        /// </summary>
        public void SkipBehaviour()
        {
            _skipBehaviour = true;
        }

        /// <summary>
        /// True when the element's category in the elements repository node is bonus or simple.
        /// </summary>
        public bool IsElementId(string id)
        {
            var node = _elements.GetNode(id, '/');
            var category = node.GetString("category", string.Empty);
            return category == "bonus" || category == "simple";
        }

        /// <summary>
        /// Sums ElementsCount over simple and bonus ids, so the result is only as current as the
        /// last UpdateElementsCount call.
        /// </summary>
        public int GetMatchElementsCount()
        {
            var count = 0;
            foreach (var item in ElementsCount)
            {
                if (IsElementId(item.Key))
                {
                    count += item.Value;
                }
            }

            return count;
        }

        /// <summary>
        /// Order matters here. Events, counters and generators come first, then the grid, then
        /// SetLinks (it needs every cell and KeysMassive), then the tasks, and finally the tuner's
        /// first pass on the finished board.
        /// </summary>
        private void Initialization()
        {
            Match3MapEvent = new Match3MapEvent();
            MapEvents = new Match3MapEventListener(this);

            IsUsedFreeBooster = (!(BattleView.Boosters.Contains("ui_free_add_moves") || BattleView.Boosters.Contains("ui_free_add_time")));
            CountUsedPayAddMovesBooster = 0;
            Score = 0;
            RebuildResult = true;
            StartSeed = FrameworkRandom.GetSeed();
            _gameLog = new List<Dictionary<string, int[]>>();

            Rows = new List<int[]>();
            Cols = new List<int[]>();
            KeysMassive = new int[Height, Width];

            ElementsCount = new Dictionary<string, int>();
            HarvestedElementsCount = new Dictionary<string, int>();
            BuildingElementsCount = new Dictionary<string, int>();

            Record = new Match3MapActionsRecord(this);

            _tuner = new Match3MapTuner();

            _elements = Match3Repository.GetNode("elements", '/');
            ScoresHandler = new ScoresHandler(_scores);
            ElementsGenerator = new ElementSource(this);

            GlobalDamageModifer = Mathf.Max(BattleView.DamageModifer, 1);
            _critProbability = new WeghtProbability(FrameworkRandom);
            // Crit weights are percentages, e.g. CritChance 15 gives weight 15 to crit and 85 to
            // none.
            _critProbability.AddWeight("crit", BattleView.CritChance);
            _critProbability.AddWeight("none", 100 - BattleView.CritChance);

            // count starts at -1 so the first cell gets 0; row i, column j gets i * Width + j, and
            // row 0 is the top row, whose up links are -1.
            var count = -1;
            for (var i = 0; i < Height; i++)
            {
                var getline = new int[Width];
                for (var j = 0; j < Width; j++)
                {
                    count = count + 1;
                    KeysMassive[i, j] = count;
                    Add(count, new Match3Cell(count, Match3MapEvent.Match3Cell, User));
                    getline[j] = count;
                    this[count].Row = i;
                    this[count].Col = j;
                }
                Rows.Add(getline);
            }

            // Cols is the transpose of Rows: column i lists ids from row 0 down, e.g. column 3 is
            // 3, 11, 19, ..., 67.
            for (var i = 0; i < Width; i++)
            {
                var getcol = new int[Height];

                for (var j = 0; j < Height; j++)
                {
                    getcol[j] = KeysMassive[j, i];
                }
                Cols.Add(getcol);
            }

            SetLinks();

            foreach (var item in BattleView.Tasks)
            {
                _tasks.Add(item.Value.CreateModel(User));
            }

            _tuner.TuneMapFirstPass(this);
        }

        /// <summary>
        /// Must be called before Create, which looks this id up in BattleComplexitiesView.
        /// </summary>
        public void SetComplexity(string id)
        {
            _complexityId = id;
        }

        /// <summary>
        /// Runs once. It sets up the skinner box, applies the opening booster outside PvE, fills
        /// the board and prepares mode-specific state, then starts WaitForCreate, which plays the
        /// first free turn before the map counts as created.
        /// </summary>
        public virtual void Create()
        {
            if (_created) return;

            BattleComplexityView complexity = StateManager.Views.BattleComplexitiesView[_complexityId];
            _skinnerBox = new SkinnerBox(this, ElementsGenerator, complexity);
            _skinnerBox.SetColors();

            Record.Clear();

            // Outside PvE battles, every cell's timing starts at 2. A damage_all_buildings booster
            // built by the factory is then activated with the target list {-1}.
            if (BattleType != GameTypes.PvEBattle)
            {
                SetTimeAllCells(2f);

                var booster = (BoosterMatch3)FactoryManager.Instance.Build<Match3Map, string, RawNode,
                    Player>(typeof(BoosterMatch3), "damage_all_buildings", this, "start_pvp_all_damage",
                    BoostersRepository.GetNode("start_pvp_all_damage", '/'), User);

                booster.Activate(new List<int> { -1 });
            }

            CreateElements();
            UpdateElementsCount();

            // The opening fill leaves no cell flagged new or harvested, so the first turn starts
            // with clean flags.
            UncheckNew();
            UncheckHarvested();

            // DropDown takes its cap from the first dropdown task and counts dropdowns already
            // placed. Boarding builds its booster and takes the injection count from the first
            // boarding task.
            switch (GameType)
            {
                case GameTypes.DropDown:
                    if (TasksExist("dropdown").Count > 0)
                    {
                        MaxDropdown = TasksExist("dropdown")[0].Value;
                    }
                    _dropdownStepsTrigger = BattleView.DropDownCounter;
                    _maxDropdownOnField = _fieldCells.Values.Count(IsDropdown);

                    break;
                case GameTypes.Boarding:
                    _boardingGameBooster = new BoardingGameBooster(this, "boarding_game", Match3Repository, User);

                    if (TasksExist("boarding").Count > 0)
                    {
                        _boardingGameBooster.IngectionsCount = TasksExist("boarding")[0].Value;
                    }

                    break;
            }

            if (IsRain)
            {
                _thunderstormBooster = new ThunderstormBooster(this, "thunderstorm", Match3Repository, User);
            }

            // Boarding runs one step with no delay before the first turn.
            if (GameType == GameTypes.Boarding)
            {
                _boardingGameBooster.OnceDelay = 0;
                _boardingGameBooster.ProcessStep();
            }

            _behaviour.StartCoroutine(WaitForCreate());
        }

        /// <summary>
        /// The free turn GameNoStep settles the opening board first. Then the timer and tutorial
        /// effect start, _created is set (which enables dropdown spawning in InputElement), and in
        /// visual mode the view is told the map exists.
        /// </summary>
        private IEnumerator WaitForCreate()
        {
            yield return _behaviour.StartCoroutine(GameNoStep());
            StartGameOnTime();

            if (IsTutorialActive)
            {
                new TutorialEffectBooster(this, "tutorial_selected_booster", Match3Repository, User);
            }

            _created = true;

            if (Visually)
            {
                Event.Call(Match3MapEvent.createMap, this, null);
            }
        }

        /// <summary>
        /// Adds to the remaining time and starts the timer if none is running.
        /// </summary>
        public void AddGameTimer(int timeLimit)
        {
            TimeLimit += timeLimit;
            StartGameOnTime();
        }

        /// <summary>
        /// Does nothing while a timer exists or TimeLimit is 0. Otherwise it creates a Timer with
        /// interval argument 1 whose callback lowers TimeLimit. Once TimeLimit falls below 1, the
        /// callback disposes the timer and sets game over, which the tick event reports in
        /// GameOwer. E.g. TimeLimit 2 ends the game on the second tick.
        /// </summary>
        protected void StartGameOnTime()
        {
            if (_gameTimer != null || TimeLimit == 0) return;

            _gameTimer = new Timer(1, () =>
            {
                TimeLimit -= 1;
                if (TimeLimit < 1)
                {
                    _gameTimer.Dispose();
                    _gameTimer = null;
                    _gameOver = true;
                }

                if (!Visually) return;

                Event.Call(Match3MapEvent.timerTick, this, new Match3MapParams
                {
                    TimeLimit = TimeLimit,
                    GameOwer = _gameOver
                });
            }, false);
        }

        /// <summary>
        /// Aligns every cell, element and trigger to the latest start time on the board, so the
        /// next batch of actions is scheduled after everything already queued.
        /// </summary>
        public void SetMaxTimeAllCells()
        {
            var maxTime = MaxTime();
            SetTimeAllCells(maxTime);
        }

        public void SetTimeAllCells(float time)
        {
            foreach (Match3Cell cell in _fieldCells.Values)
            {
                cell.StartTime = time;
                cell.CreateTime = time;

                if (!cell.IsEmpty)
                {
                    cell.Element.StartTime = time;
                }

                if (cell.Trigger != null)
                {
                    cell.Trigger.StartTime = time;
                }

                if (cell.IsCreator)
                {
                    cell.CreateTime = time;
                }
            }
        }

        /// <summary>
        /// Largest start time among cells, elements and triggers, never below 0 because the scan
        /// starts from 0; e.g. element 1.2, trigger 0.5 and cell 1.5 give 1.5.
        /// </summary>
        public float MaxTime()
        {
            var maxTime = 0f;
            foreach (var cell in _fieldCells.Values)
            {
                if (!cell.IsEmpty && cell.Element.StartTime > maxTime)
                {
                    maxTime = cell.Element.StartTime;
                }

                if (cell.Trigger != null && cell.Trigger.StartTime > maxTime)
                {
                    maxTime = cell.Trigger.StartTime;
                }

                if (cell.StartTime > maxTime)
                {
                    maxTime = cell.StartTime;
                }
            }

            return maxTime;
        }

        /// <summary>
        /// Checks the swap and lets the elements interact when the code is 3. Visual mode only
        /// reports the code to the view. Headless, codes 0 and 1 end the game as lost, and 2 and 3
        /// run a paid turn.
        /// </summary>
        public virtual void ProcessingActions(int cell1, int cell2)
        {
            Cell1 = cell1;
            Cell2 = cell2;

            Match3Cell mCell1 = this[cell1];
            Match3Cell mCell2 = this[cell2];

            string interactionId = string.Empty;
            int isAvaible = CheckProcessAvailable(mCell1, mCell2, ref interactionId);

            if (isAvaible == 3)
            {
                ResetElementsState();
                mCell1.Element.Interact(mCell2, interactionId);
            }


            if (Visually)
            {
                Event.Call(Match3MapEvent.exchangeStep, this, new ExchangeParams(isAvaible, cell1, cell2, interactionId));
            }
            else
            {
                switch (isAvaible)
                {
                    case 0:
                    case 1:
                        Event.Call(Match3MapEvent.gameover, this, new GameOverParams(false));
                        break;
                    default:
                        _behaviour.StartCoroutine(GameMatch3());
                        break;
                }
            }
        }

        /// <summary>
        /// Returns 0 when the game is over, the cells are not linked, they lie under different
        /// domes, or neither interaction nor switching is possible. Returns 3 when the first
        /// element can interact with the second, with interactionId filled. Otherwise it swaps the
        /// elements: if any chain appears it keeps the swap and returns 2, else it swaps back and
        /// returns 1. So a result of 2 leaves the board changed.
        /// </summary>
        public int CheckProcessAvailable(Match3Cell mCell1, Match3Cell mCell2, ref string interactionId)
        {
            var result = 0;
            if (!_gameOver)
            {
                if (mCell1.CheckCrossLink(mCell2) != null || mCell2.Element.LinkedCells.Contains(mCell1.Id))
                {
                    if (mCell1.UnderTheDomeId == mCell2.UnderTheDomeId)
                    {
                        if (mCell1.Element.CheckInteraction(mCell2, ref interactionId))
                        {
                            result = 3;
                        }
                        else if (CanSwitch(mCell1) && CanSwitch(mCell2))
                        {
                            var tempElem = mCell1.Element;
                            mCell1.SetElement(mCell2.Element);
                            mCell2.SetElement(tempElem);
                            if (CheckingForChains().Count == 0)
                            {
                                mCell2.SetElement(mCell1.Element);
                                mCell1.SetElement(tempElem);
                                result = 1;
                            }
                            else
                            {
                                result = 2;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public virtual void GameMatch3NoStep()
        {
            _behaviour.StartCoroutine(GameNoStep());
        }

        /// <summary>
        /// Free turn. It announces MoveCost 0 and runs Match3Cycle in special mode, which skips the
        /// per-step phase, cooldown iteration, prepare and used-booster cleanup, and runs only
        /// iteration boosters with IgnoreSpecialCycle.
        /// </summary>
        private IEnumerator GameNoStep()
        {
            Event.Call(Match3MapEvent.startTurn, this, new Match3MapParams { MoveCost = 0 });

            yield return _behaviour.StartCoroutine(Match3Cycle(true));

            UpdateElementsCount();

            if (Visually)
            {
                Event.Call(Match3MapEvent.showIterationsRecord, this, new IterationsRecordParams(Record));
            }
            else
            {
                CheckGameover();
            }
        }

        /// <summary>
        /// Paid turn. It logs the swap when moveCost is not 0, moves moveCost from Steps to
        /// SpentSteps, and counts one turn towards dropdown spawning even at cost 0. Steps is
        /// clamped at 0, e.g. 0 steps with cost 1 gives -1, then 0. The skinner box advances a step
        /// only for a positive cost.
        /// </summary>
        public IEnumerator GameMatch3(int moveCost = 1)
        {
            if (moveCost != 0)
            {
                AddActionInGameLog("move", new[] {Cell1, Cell2});
            }

            SpentSteps += moveCost;
            Steps -= moveCost;

            Event.Call(Match3MapEvent.startTurn, this, new Match3MapParams { MoveCost = moveCost });
            
            _dropdownSteps++;
            if (Steps < 0) Steps = 0;

            if (moveCost > 0)
            {
                _skinnerBox.IncStep();
            }

            if (Visually)
            {
                Event.Call(Match3MapEvent.changeSteps, this);
            }

            yield return _behaviour.StartCoroutine(Match3Cycle());

            UpdateElementsCount();

            if (Visually)
            {
                Event.Call(Match3MapEvent.showIterationsRecord, this, new IterationsRecordParams(Record));
            }
            else
            {
                CheckGameover();
            }
        }

        /// <summary>
        /// CheckGameover calls both predicates without a null check, so they must be assigned
        /// before it runs; CheckGameplayAbility also calls VictoryCondition after a reshuffle gives
        /// up.
        /// </summary>
        public Predicate<Match3Map> VictoryCondition { get; set; }
        public Predicate<Match3Map> GameOverCondition { get; set; }

        /// <summary>
        /// A victory already flagged only ends the turn. Otherwise game over is latched (this
        /// method never clears it) and victory is evaluated. The gameover event reports a win only
        /// when victory holds and the game is also over; every other case goes to
        /// CheckGameplayAbility, which can still end the game.
        /// </summary>
        public void CheckGameover()
        {
            Record.Clear();

            if (GameVictory)
            {
                Event.Call(Match3MapEvent.endTurn, this);
            }
            else
            {
                _gameOver = _gameOver || GameOverCondition(this);
                _complete = VictoryCondition(this);

                if (_complete && _gameOver)
                {
                    _gameOver = true;
                    _skinnerBox.HinderOnGamover();
                    Event.Call(Match3MapEvent.gameover, this, new GameOverParams(true));
                }
                else
                {
                    CheckGameplayAbility();
                }
            }
        }

        /// <summary>
        /// With no possible move the board is reshuffled. If the reshuffle gives up, the game ends
        /// and reports the victory condition as its result. After a successful reshuffle, visual
        /// mode gets a rebuild event and the params are cleared, while headless mode ends the turn
        /// and keeps them for ContinueWithSteps. With moves left, a game already over ends as lost;
        /// otherwise counts are refreshed and the turn ends.
        /// </summary>
        public void CheckGameplayAbility()
        {
            if (CheckFieldAvailable().Count == 0)
            {
                RebuildResultParams = RebuildMap();
                RebuildResult = !(RebuildResultParams == null);
                if (!RebuildResult)
                {
                    _gameOver = true;
                }

                if (_gameOver)
                {
                    Event.Call(Match3MapEvent.gameover, this, new GameOverParams(VictoryCondition(this)));
                }
                else if (Visually)
                {
                    Event.Call(Match3MapEvent.rebuild, this, RebuildResultParams);
                    RebuildResultParams = null;
                }
                else
                {
                    Event.Call(Match3MapEvent.endTurn, this);
                }
            }
            else
            {
                if (_gameOver)
                {
                    Event.Call(Match3MapEvent.gameover, this, new GameOverParams(false));
                }
                else
                {
                    UpdateElementsCount();

                    Event.Call(Match3MapEvent.endTurn, this);
                }
            }
        }

        /// <summary>
        /// Runs ProcessCooldown on elements, or on triggers when isTrigger is set, in descending
        /// OrderActivate. Elements with IsSyncActivate are grouped by Type, and each group takes
        /// the order of its last member seen. All synchronised groups run before any unsynchronised
        /// element. After every group or single element the board times are aligned, so the next
        /// one starts after all earlier animations.
        /// </summary>
        protected void ProcessCooldownInElement(bool isTrigger = false)
        {
            //start time elements
            SetMaxTimeAllCells();
            var cells = !isTrigger ? _fieldCells.Values.Where(IsCooldown).ToList() : _fieldCells.Values.Where(IsTriggerCooldown).ToList();
            var syncOrders = new Dictionary<string, int>();
            var noSyncOrders = new Dictionary<ElementBase, int>();
            var syncEleOrders = new Dictionary<string, List<ElementBase>>();

            foreach (Match3Cell cell in cells)
            {
                ElementBase element = !isTrigger ? cell.Element : cell.Trigger;

                if (element.IsSyncActivate)
                {
                    string type = element.Type;
                    syncOrders[type] = element.OrderActivate;

                    if (!syncEleOrders.ContainsKey(type))
                    {
                        syncEleOrders[type] = new List<ElementBase>();
                    }

                    //если элемента еще нету добавим
                    if (!syncEleOrders[type].Contains(element))
                    {
                        syncEleOrders[type].Add(element);
                    }
                }
                else
                {
                    noSyncOrders[element] = element.OrderActivate;
                }
            }

            while (syncOrders.Count > 0)
            {
                var maxValue = int.MinValue;
                var maxType = string.Empty;

                foreach (var elem in syncOrders)
                {
                    if (elem.Value > maxValue)
                    {
                        maxValue = elem.Value;
                        maxType = elem.Key;
                    }
                }

                syncOrders.Remove(maxType);

                var startTime = MaxTime();

                // Group members start from the current MaxTime, and each member whose
                // ProcessCooldown returns true pushes the next one back by its DelaySyncActivate;
                // e.g. start 1.0 and two firing members with delay 0.3 start at 1.0 and 1.3.
                foreach (ElementBase elem in syncEleOrders[maxType])
                {
                    elem.StartTime = startTime;

                    var result = elem.ProcessCooldown();
                    if (result)
                    {
                        startTime += elem.DelaySyncActivate;
                    }
                }

                //выровняем StartTime
                SetMaxTimeAllCells();
            }

            while (noSyncOrders.Count > 0)
            {
                var maxValue = int.MinValue;
                ElementBase maxElem = null;

                foreach (var elem in noSyncOrders)
                {
                    if (elem.Value > maxValue)
                    {
                        maxValue = elem.Value;
                        maxElem = elem.Key;
                    }
                }

                if (maxElem != null)
                {
                    noSyncOrders.Remove(maxElem);
                    maxElem.ProcessCooldown();
                }

                //выровняем StartTime
                SetMaxTimeAllCells();
            }

        }

        /// <summary>
        /// Cascade loop of one turn. It alternates booster iterations, element iterations, one
        /// gravity pass and a harvest until nothing moves or matches. In a normal turn, the first
        /// time the board settles it runs the per-step phase once and loops again to resolve its
        /// effects. Boosters can restart a settled board.
        /// </summary>
        private IEnumerator Match3Cycle(bool isSpecial = false)
        {
            bool keepCycling = true;
            bool skiped = false;

            // The first Harvesting call catches chains made by the swap itself, before anything
            // falls.
            ResetElementsState();

            _scoreModifier = 1;
            _chainsCount = 0;

            Harvesting();

            while (keepCycling)
            {
                _skinnerBox.IncIteration(_chainsCount);
                ProcessBoostersIteration(isSpecial);

                var elements = new List<ElementBase>();
                // Visited elements are tracked, so each distinct element gets one Iteration call
                // even when more than one cell holds it.
                foreach (var cell in _fieldCells.Values)
                {
                    if (cell.IsEmpty || elements.Contains(cell.Element))
                    {
                        continue;
                    }

                    cell.Element.Iteration();
                    elements.Add(cell.Element);
                }

                // True here means the gravity pass moved nothing.
                keepCycling = ShiftDownMapIteration();

                _skinnerBox.Process(keepCycling);

                var harvested = Harvesting();
                if (harvested && !_skipBehaviour)
                {
                    yield return new WaitForEndOfFrame();
                }

                UncheckHarvested();
                // Continue while elements still moved or chains were harvested.
                keepCycling = !keepCycling || harvested;

                if (!isSpecial)
                {
                    var cooldownCells = GetAllCells(IsCooldown).ToList();
                    foreach (var cell in cooldownCells)
                    {
                        cell.Element.IterationProcessCooldown();
                    }

                    // The first time a normal turn settles (skiped guards it), the step phase runs
                    // in this order: Step on each element, cooldowns for elements then triggers,
                    // infections, EndStep, booster steps, then time alignment and speed reset.
                    // keepCycling is forced true so anything this phase creates is resolved.
                    if (!keepCycling && !skiped)
                    {
                        SetMaxTimeAllCells();
                        UncheckNew();
                        var elems = new List<ElementBase>();

                        foreach (var cell in _fieldCells.Values)
                        {
                            if (cell.IsEmpty || elems.Contains(cell.Element))
                            {
                                continue;
                            }

                            cell.Element.Step();
                            elems.Add(cell.Element);
                        }

                        ProcessCooldownInElement();
                        ProcessCooldownInElement(true);

                        // Infect cells are those whose element's BaseElement is infects.
                        // Processing with the infects element node runs only if
                        // Infects.IsAvailable is already set, and the flag is set to true
                        // afterwards.
                        var infectCells = GetAllCells("infects", IsCompareBaseElement).ToList();
                        if (infectCells.Count > 0)
                        {
                            if (Infects.IsAvailable)
                            {
                                Infects.ProcessInfections(this, Match3Repository.GetNode("elements/" + Infects.InfectsId, '/'), infectCells);
                            }

                            Infects.IsAvailable = true;
                        }

                        var emptyProcElems = new List<ElementBase>();
                        foreach (var _cell in _fieldCells.Values)
                        {
                            if (_cell.IsEmpty || emptyProcElems.Contains(_cell.Element))
                            {
                                continue;
                            }

                            _cell.Element.EndStep();
                            emptyProcElems.Add(_cell.Element);
                        }

                        ProcessBoostersStep();

                        SetMaxTimeAllCells();
                        ResetSpeed();

                        skiped = true;
                        keepCycling = true;
                    }

                }

                if (!keepCycling)
                {
                    // A settled board restarts if any booster reports work from ProcessAllStep.
                    keepCycling = ProcessBoostersAllSteps();
                }

                UncheckHarvested();
            }

            if (!isSpecial)
            {
                ClearUsedBoosters();

                var prepareCells = GetAllCells(CanPrepare).ToList();
                foreach (Match3Cell cell in prepareCells)
                {
                    cell.Element.ProcessPrepare();
                }
            }

            // All timing values are zeroed, so the next turn's times start from 0.
            UncheckNew();
            ResetFieldStates();
            _scoreModifier = 1;
        }

        /// <summary>
        /// First activates dropdown elements whose element's cell is flagged IsDropdown. Then it
        /// finds chains, merges crossing ones with ParsChains and handles each by type:
        /// three-chains are destroyed and damage buildings; four, five and cross chains also create
        /// a lined, shifting or bomb element. Bonus elements caught in chains are activated last.
        /// Returns true when a dropdown was activated or any chain was found.
        /// </summary>
        public bool Harvesting()
        {
            var harvest = false;

            foreach (var cell in GetAllCells(IsDropDown).ToList())
            {
                if (!cell.Element.Cell.IsDropdown)
                {
                    continue;
                }

                harvest = true;

                cell.Element.Activate(cell.Element);
            }

            var setChains = CheckingForChains();
            var newCell = GetAllCells(obj => IsNew(obj) && IsSimple(obj)).ToList();

            setChains = ParsChains(setChains);

            _chainsCount += setChains.Count();

            var bonusInDamageIndex = new List<int>();

            foreach (var chain in setChains)
            {
                // New simple elements next to a chain cell get the chain element's FriendId added
                // to their BlockedColor.
                foreach (var cell1 in chain)
                {
                    foreach (var cell2 in this[cell1].GetCrossLinks())
                    {
                        if (newCell.Contains(this[cell2]) && !this[cell2].IsEmpty)
                        {
                            this[cell2].Element.BlockedColor.Add(this[cell1].Element.FriendId);
                        }
                    }
                }

                switch (chain.TypeOfChain)
                {
                    case ChainType.Three:
                        // All three cells share the latest of their start times before damage and
                        // destruction are scheduled.
                        EqualizeStartTime(chain);

                        //есть ли у нас хоть один нанесённый урон
                        var dmgCells = ChainDamage(chain);

                        //установка значения игроком
                        var installedCell = CheckPlayerCells(chain);
                        // CheckPlayerCells also resets Cell1 and Cell2 to -1 when this chain holds
                        // one of them, so later chains in the cascade no longer follow the swap
                        // position.
                        var bonusInCell = GetBonusfromChain(chain);
                        bonusInDamageIndex.AddRange(bonusInCell);

                        SetChainDurationToDamage(chain, dmgCells.Count > 0);

                        // The middle cell's element carries the chain's score.
                        SetElementScore("three", this[chain[1]].Element, ActionType.Destroy);

                        var maxDestruct = 0f;
                        foreach (var c in chain)
                        {
                            if (!IsSimple(this[c])) continue;
                            maxDestruct = this[c].Element.DestroyDuration;
                            break;
                        }

                        ActivateNotBonusInChain(chain);

                        // Bonus cells start after the first simple element's DestroyDuration,
                        // staggered by 0.05 each when damage was dealt; e.g. duration 0.7 with two
                        // bonuses gives 0.7 and 0.75 added.
                        for (var i = 0; i < bonusInCell.Count; i++)
                        {
                            var unInt = bonusInCell[i];
                            this[unInt].Element.StartTime += maxDestruct;
                            if (dmgCells.Count > 0)
                                this[unInt].Element.StartTime += i * 0.05f;
                        }

                        break;
                    //4х  - линейка
                    case ChainType.Four:

                        ProcessLongChains(chain, "lined", "four", ref bonusInDamageIndex);
                        break;
                    //5ь - бабочка
                    case ChainType.Five:

                        ProcessLongChains(chain, "shifting", "five", ref bonusInDamageIndex);
                        break;
                    //8ь4 - бомба
                    case ChainType.Cross:

                        ProcessLongChains(chain, "bomb", "cross", ref bonusInDamageIndex);
                        break;
                }
            }

            // Bonus elements from all chains are activated only after every chain has been
            // processed, and only if their cell still holds an element.
            foreach (var unint in bonusInDamageIndex)
            {
                if (!this[unint].IsEmpty)
                {
                    this[unint].ActivateElement();
                }
            }

            // Per-harvest activation bookkeeping on every cell is reset before the next harvest.
            foreach (var cell in _fieldCells.Values)
            {
                cell.ActivatedCells.Clear();
                cell.ActivatorCell = -1;
            }

            // Raising the multiplier here makes the next harvest of the cascade score three and
            // simple points twice, the one after three times, and so on.
            if (setChains.Count > 0)
            {
                if (!harvest) harvest = true;
                _scoreModifier++;
            }

            return harvest;
        }

        /// <summary>
        /// Replaces one cell of a long chain with a bonus element of the given type and destroys
        /// the rest, scheduling damage animations around the moment the bonus appears.
        /// </summary>
        private void ProcessLongChains(List<int> chain, string type, string scoreType, ref List<int> bonusInChains)
        {
            EqualizeStartTime(chain);

            // The default position is the middle, index Count / 2 (e.g. 2 for four cells), or
            // index 0 for crosses, where ParsChains put the shared cell. create_direction is
            // perpendicular to the chain.
            var installedCell = chain[scoreType == "cross" ? 0 : chain.Count / 2];
            var dircetion = ParamDirection(chain[0], chain[1]);
            var createDirection = dircetion == "h" ? "v" : "h";

            // While a swap cell is still set, direction follows the swap instead of the chain;
            // create_direction keeps the value taken from the chain.
            if (Cell1 > -1 || Cell2 > -1)
            {
                dircetion = ParamDirection(Cell1, Cell2);
            }

            // A swapped cell in the chain overrides the position, shifted to the nearest cell
            // without a bonus.
            installedCell = CheckPlayerCells(chain, installedCell);

            var replaceChain = new List<int>(chain);
            replaceChain.Remove(installedCell);

            var bonusInCell = GetBonusfromChain(replaceChain);
            bonusInChains.AddRange(bonusInCell);

            var dmgCells = ChainDamage(chain);
            var hasDamageCells = dmgCells.Count > 0;

            var elementParams = new Dictionary<string, object>
            {
                {
                    "friendId", this[installedCell].Element.FriendId
                },
                {
                    "color", this[installedCell].Element.ColorName
                },
                {
                    "direction", dircetion
                },
                {
                    "create_direction", createDirection
                }
            };

            SetChainDurationToDamage(chain, hasDamageCells);

            var animationCell = this[installedCell].Element.AnimationTarget;
            // The old element is kept as OldElement, so its damage and crit still reach the
            // building in ActivateNotBonusInChain. The cell's trigger fires before the new element
            // is placed.
            var tempElem = this[installedCell].Element;
            this[installedCell].StartTime = tempElem.StartTime;
            this[installedCell].TempChain.AddRange(replaceChain);
            this[installedCell].ClearElement();
            this[installedCell].ActivateTrigger();

            var createdElement = this[installedCell].SetElement(type, Match3Repository.GetNode("elements/" + type, '/'), new RawNode(elementParams), this, true);
            var startTime = createdElement.StartTime;

            // With damage, the bonus appears 0.3 later per chain cell, e.g. 1.5 later for a chain
            // of five.
            if (hasDamageCells)
            {
                createdElement.StartTime += chain.Count * 0.3f;
                this[installedCell].StartTime = createdElement.StartTime;
            }
            createdElement.IsNew = false;
            createdElement.Cell.TempChain.Clear();
            createdElement.OldElement = tempElem;

            // Bonus elements in the rest of the chain start with the created element, 0.05 apart.
            var i = 0f;
            foreach (var unInt in bonusInCell)
            {
                this[unInt].Element.StartTime = createdElement.StartTime;
                this[unInt].Element.StartTime += 0.05f * i;
                i++;
            }

            var damageElements = GetDamageElements(dmgCells);
            this[installedCell].Element.AnimationTarget = animationCell != null ? new ElementBase.AnimateTarget { DamageElements = damageElements, DamageCells = dmgCells, TargetCell = animationCell.TargetCell, TargetElement = animationCell.TargetElement } : new ElementBase.AnimateTarget { DamageCells = dmgCells, DamageElements = damageElements };

            SetElementScore(scoreType, this[installedCell].Element, ActionType.Create);

            SetCombineElementToChain(replaceChain, installedCell);

            // Damage cells are padded with the last target until the list is as long as the chain,
            // e.g. five cells with three targets repeat the last target twice.
            if (hasDamageCells)
            {
                var dmgChangeCount = chain.Count - dmgCells.Count;
                var lastCell = dmgCells.Last();
                if (dmgChangeCount > 0)
                {
                    for (var a = 0; a < dmgChangeCount; a++)
                    {
                        dmgCells.Add(lastCell);
                    }
                }
            }
            // Each target starts no earlier than startTime + 0.7 + 0.2 * j, with startTime taken
            // before the delay added above; e.g. 0.7, 0.9, 1.1.
            for (var j = 0; j < dmgCells.Count; j++)
            {
                var jInt = dmgCells[j];
                var jStart = startTime + j * 0.2f + 0.7f;
                if (this[jInt].Element.StartTime < jStart)
                {
                    this[jInt].Element.StartTime = jStart;
                }
            }

            ActivateNotBonusInChain(replaceChain, installedCell, true, dmgCells.Count > 0);
        }

        /// <summary>
        /// "v" when the cells are linked up or down, "h" for any other link or none.
        /// </summary>
        private string ParamDirection(int cell1, int cell2)
        {
            var dragDirection = this[cell1].CheckCrossLink(this[cell2]);
            return dragDirection == LinkDirection.Up || dragDirection == LinkDirection.Down ? "v" : "h";
        }

        /// <summary>
        /// Picks the cell that receives a created bonus. If the chain contains Cell1 (checked
        /// first) or Cell2, that cell is used and both swap cells are reset to -1. From the chosen
        /// position it checks offsets 0 to 9, left then right in chain order, and returns the first
        /// cell without a bonus. Otherwise it returns the input unchanged, e.g. -1 when no position
        /// was given. E.g. chain [4, 5, 6, 7] with Cell1 6 holding a bonus: offset 0 fails, and
        /// offset 1 to the left gives 5.
        /// </summary>
        private int CheckPlayerCells(List<int> chain, int installedCell = -1)
        {
            if (chain.Contains(Cell1))
            {
                installedCell = Cell1;
                Cell1 = -1;
                Cell2 = -1;
            }
            else if (chain.Contains(Cell2))
            {
                installedCell = Cell2;
                Cell1 = -1;
                Cell2 = -1;
            }

            if (installedCell != -1)
            {
                for (var i = 0; i < 10; i++)
                {
                    var t = chain.IndexOf(installedCell) - i;
                    if (t >= 0 && !IsBonus(this[chain[t]]))
                    {
                        return chain[t];
                    }

                    t = chain.IndexOf(installedCell) + i;
                    if (t <= chain.Count - 1 && !IsBonus(this[chain[t]]))
                    {
                        return chain[t];
                    }
                }
            }

            return installedCell;
        }

        /// <summary>
        /// Every occupied chain element gets a reference to the chain and, when damage is dealt, a
        /// destroy duration of 0.7.
        /// </summary>
        private void SetChainDurationToDamage(List<int> chain, bool hasDamageCells)
        {
            foreach (var cell in chain)
            {
                if (this[cell].IsEmpty) continue;

                this[cell].Element.Chain = chain;

                if (hasDamageCells)
                {
                    this[cell].Element.DestroyDuration = 0.7f;
                }
            }
        }

        /// <summary>
        /// Skips empty cells; a building hit by several chain elements appears once per hit.
        /// </summary>
        private List<ElementBase> GetDamageElements(List<int> damageCells)
        {
            var damageElements = new List<ElementBase>();

            foreach (var it in damageCells)
            {
                if (this[it].IsEmpty)
                {
                    continue;
                }

                damageElements.Add(this[it].Element);
            }

            return damageElements;
        }

        /// <summary>
        /// Each non-bonus, damageable chain element without a combine target is pointed at the
        /// created element, which lists it in CombineTargets.
        /// </summary>
        private void SetCombineElementToChain(List<int> chain, int installedCell)
        {
            foreach (var it in chain)
            {
                if (this[it].IsEmpty || IsBonus(this[it]) || !CanBeDamaged(this[it]) || this[it].Element.CombineElement != null)
                {
                    continue;
                }
                this[it].Element.CombineElement = new ElementBase.AnimateTarget
                {
                    TargetElement = this[installedCell].Element,
                    TargetCell = this[installedCell]
                };
                this[installedCell].Element.CombineTargets.Add(this[it].Element);
            }
        }

        /// <summary>
        /// Destroys the non-bonus elements of a chain and applies their building damage. Each hit
        /// building is collected once and activated after all damage has been dealt.
        /// </summary>
        private void ActivateNotBonusInChain(List<int> chain, int installedCell = -1, bool whaiteForCreate = false, bool damageBuildings = false)
        {
            var listBuildingElements = new List<BuildingElementBase>();
            foreach (var it in chain)
            {
                var element = this[it].Element;
                if (IsBonus(this[it]) || element == null)
                {
                    continue;
                }

                if (whaiteForCreate && !IsHasEffect(this[it]) && !this[it].IsEmpty)
                {
                    // While a bonus is being created, plain elements without an effect take (1 +
                    // cells) * 0.3 to disappear when buildings are damaged, e.g. 1.2 for three
                    // cells, or 0.5 otherwise.
                    element.DestroyDuration = damageBuildings ? (1f + chain.Count) * 0.3f : 0.5f;
                }
                this[it].IsHarvested = true;
                this[it].ActivateElement();

                //Получение урона
                if (element.AnimationTarget == null)
                    continue;

                var buildingElement = element.AnimationTarget.TargetElement as BuildingElementBase;
                if (buildingElement != null)
                {
                    if (!listBuildingElements.Contains(buildingElement))
                    {
                        listBuildingElements.Add(buildingElement);
                    }
                    // Only for chains without a created bonus is the building's start pushed to
                    // the damaging element's start.
                    if (installedCell == -1 && buildingElement.StartTime < element.StartTime)
                    {
                        buildingElement.StartTime = element.StartTime;
                    }
                    // A hit counts as failed when the building cannot take damage and its cell
                    // lacks the invisible_boarding effect.
                    element.AnimationTarget.isFail = !IsHasEffect(buildingElement.Cell, "invisible_boarding") && !buildingElement.CanAction(ActionType.GetDamage);
                    buildingElement.SetDamage(element.GetDamageValue(), element.CritDamage, it);
                }
            }

            // The created bonus's cell also damages its target, using the replaced element's
            // damage and crit values.
            if (installedCell != -1 && this[installedCell].Element.AnimationTarget != null)
            {
                var buildingElement = this[installedCell].Element.AnimationTarget.TargetElement as BuildingElementBase;
                if (buildingElement != null)
                {
                    if (!listBuildingElements.Contains(buildingElement))
                    {
                        listBuildingElements.Add(buildingElement);
                    }
                    this[installedCell].Element.AnimationTarget.isFail = !IsHasEffect(buildingElement.Cell, "invisible_boarding") && !buildingElement.CanAction(ActionType.GetDamage);
                    buildingElement.SetDamage(this[installedCell].Element.OldElement.GetDamageValue(), this[installedCell].Element.OldElement.CritDamage, installedCell);
                }
            }

            foreach (var buildingElement in listBuildingElements)
            {
                buildingElement.Cell.ActivateElement();
            }
        }

        /// <summary>
        /// Cell ids in the chain that hold bonus elements, in chain order.
        /// </summary>
        private List<int> GetBonusfromChain(List<int> chain)
        {
            var bonusInDamageCell = new List<int>();

            foreach (var it in chain)
            {
                if (IsBonus(this[it]))
                {
                    bonusInDamageCell.Add(it);
                }
            }
            return bonusInDamageCell;
        }
    }
}
