/*
 * Drives a match-3 board through setup, swaps and cascades, and can run with no visuals. When
 * Visually is false, results that would go out as display events are settled in place instead, by
 * checking for game over or raising it. Create builds the board once and settles it through
 * GameMatch3NoStep. ProcessingActions takes a swap and, without visuals, hands it to GameMatch3Vp,
 * which spends the move and runs Match3CycleVp. Match3CycleVp is the cascade loop for both paths;
 * the no-move path runs it in special mode. Cell1, Cell2, the skinner box, Record and the step
 * counters are state kept across these calls.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using Assets.game.match3.model.skinnerBox;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.modelsView.pve_maps.zones.battles.complexity;
using Assets.game.stateManager;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using UnityEngine;

namespace Assets.game.match3.model
{
    public class Match3MapVirtualPlayer : Match3Map
    {
        public int ThreadId;

        public Match3MapVirtualPlayer(GameTypes battleType, StateManager stateManager, BattleView battleView,      assets.framework.models.randoms.Random random, MonoBehaviour behaviour, IList<int> stars, bool visually = true, bool isTutorial = false)             : base(battleType, stateManager, battleView, random, behaviour, stars, visually, isTutorial)         {         }

        public override void Create()
        {
            // Repeat calls return at once; _created is set only near the end, after the board is
            // built.
            if (_created)
            {
                return;
            }

            var complexity = StateManager.Views.BattleComplexitiesView[_complexityId];

            // The skinner box gets the map, its element generator and the battle's complexity, and
            // its colors are set before CreateElements fills the board.
            _skinnerBox = new SkinnerBox(this, ElementsGenerator, complexity);
            _skinnerBox.SetColors();

            // Clears the iteration record, so the record shown after the first cycle holds only
            // this map's iterations.
            Record.Clear();

            // Outside PvE battles every cell's time is set to 2. A damage_all_buildings booster,
            // built by the factory from the start_pvp_all_damage node, is then activated with the
            // single id -1 rather than a board cell. This runs before CreateElements.
            if (BattleType != GameTypes.PvEBattle)
            {
                SetTimeAllCells(2);
                ((BoosterMatch3)FactoryManager.Instance.Build(typeof(BoosterMatch3), "damage_all_buildings", this, "start_pvp_all_damage", BoostersRepository.GetNode("start_pvp_all_damage", '/'), User)).Activate(new List<int> { -1 });
            }

            // Elements are created and counted, and their new and harvested marks cleared, before
            // the game-type setup below, which counts dropdown cells on the field.
            CreateElements();
            UpdateElementsCount();
            UncheckNew();
            UncheckHarvested();

            switch (GameType)
            {
                case GameTypes.DropDown:
                    // MaxDropdown comes from the first dropdown task's value; with no such task it
                    // keeps its prior value.
                    if (TasksExist("dropdown").Count > 0)
                    {
                        MaxDropdown = TasksExist("dropdown")[0].Value;
                    }

                    _dropdownStepsTrigger = BattleView.DropDownCounter;

                    // Counts the dropdown cells already placed by CreateElements.
                    _maxDropdownOnField = GetAllCells(IsDropdown).Count();
                    break;

                case GameTypes.Boarding:
                    // The booster activates itself in its constructor; the boarding task's value
                    // then replaces its default of one injection.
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

            // Places the first boarding element right away. OnceDelay is zeroed and ProcessStep
            // runs SetState, which lowers the injection count, so the task's value must already be
            // set above.
            if (GameType == GameTypes.Boarding)
            {
                _boardingGameBooster.OnceDelay = 0;
                _boardingGameBooster.ProcessStep();
            }

            // Settles the new board with a no-move cycle before the timed game starts.
            GameMatch3NoStep();
            StartGameOnTime();

            if (IsTutorialActive)
            {
                // Created here without being kept in a field.
                new TutorialEffectBooster(this, "tutorial_selected_booster", Match3Repository, User);
            }

            _created = true;

            if (Visually)
            {
                Event.Call(Match3MapEvent.createMap, this);
            }
        }

        /// <summary>
        /// Both display hooks are overridden to do nothing for the virtual player.
        /// </summary>
        protected override void ShowSeed()
        {
        }

        protected override void ShowComplexityId()
        {
        }

        public override void GameMatch3NoStep()
        {
            // Raises startTurn with MoveCost 0 and runs the cascade in special mode. No move is
            // spent, the skinner box step is not advanced, and the once-per-step phase is skipped.
            Event.Call(Match3MapEvent.startTurn, this, new Match3MapParams { MoveCost = 0 });
            Match3CycleVp(true);
            UpdateElementsCount();

            // Without visuals the game-over check runs at once instead of showing the iteration
            // record.
            if (Visually)
            {
                Event.Call(Match3MapEvent.showIterationsRecord, this, new IterationsRecordParams(Record));
            }
            else
            {
                CheckGameover();
            }
        }

        public override void ProcessingActions(int cell1, int cell2)
        {
            // Cell1 and Cell2 are kept so GameMatch3Vp can log the move pair.
            Cell1 = cell1;
            Cell2 = cell2;

            var c1 = this[cell1];
            var c2 = this[cell2];

            var errorMsg = string.Empty;
            // CheckProcessAvailable returns a result code and may fill errorMsg. Code 3 resets
            // element states and makes the first cell's element interact with the second directly.
            var cellToPark = CheckProcessAvailable(c1, c2, ref errorMsg);

            if (cellToPark == 3)
            {
                ResetElementsState();
                c1.Element.Interact(c2, errorMsg);
            }

            if (Visually)
            {
                Event.Call(Match3MapEvent.exchangeStep, this, new ExchangeParams(cellToPark, cell1, cell2, string.Empty));
            }
            else
            {
                // Without visuals the code decides the outcome: 0 or 1 ends the game with
                // GameOverParams(false), and any other code, 3 included, spends one move through
                // GameMatch3Vp.
                switch (cellToPark)
                {
                    case 1:
                    case 0:
                        Event.Call(Match3MapEvent.gameover, this, new GameOverParams(false));
                        break;
                    default:
                        GameMatch3Vp(1);
                        break;
                }
            }
        }

        /// <summary>
        /// Spends moveCost moves and runs a full cascade. A cost of 0 adds nothing to the game log
        /// and does not advance the skinner box step, but _dropdownSteps still rises by one.
        /// </summary>
        public void GameMatch3Vp(int moveCost = 1)
        {
            if (moveCost != 0)
            {
                AddActionInGameLog("move", new[] { Cell1, Cell2 });
            }

            SpentSteps += moveCost;
            Steps -= moveCost;

            Event.Call(Match3MapEvent.startTurn, this, new Match3MapParams { MoveCost = moveCost });

            _dropdownSteps++;

            // Steps is clamped at zero only after startTurn has been raised, so with 0 moves left
            // and a cost of 1, startTurn listeners see -1.
            if (Steps < 0)
            {
                Steps = 0;
            }

            if (moveCost > 0)
            {
                _skinnerBox.IncStep();
            }

            if (Visually)
            {
                Event.Call(Match3MapEvent.changeSteps, this);
            }

            Match3CycleVp();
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
        /// Repeats shifts, element iterations and harvests until the board settles. isSpecial true
        /// skips the cooldown pass, the once-per-step phase, and the closing booster cleanup and
        /// preparation.
        /// </summary>
        private void Match3CycleVp(bool isSpecial = false)
        {
            var isLoop = true;
            var isSimpleHandled = false;

            ResetElementsState();
            _scoreModifier = 1;
            _chainsCount = 0;
            // Harvests matches already on the board before the first shift.
            Harvesting();

            while (isLoop)
            {
                _skinnerBox.IncIteration(_chainsCount);
                ProcessBoostersIteration(isSpecial);

                var shiftComplete = ShiftDownMapIteration();
                _skinnerBox.Process(shiftComplete);

                // An element covering several cells appears in each of them, so the processed list
                // makes each element run Iteration once per pass.
                var processed = new List<ElementBase>();
                foreach (var cell in _fieldCells.Values)
                {
                    if (cell.IsEmpty || processed.Contains(cell.Element)) continue;

                    cell.Element.Iteration();
                    processed.Add(cell.Element);
                }

                var harvested = Harvesting();
                UncheckHarvested();

                // Another pass is needed while pieces are still falling or something was
                // harvested.
                isLoop = (!shiftComplete || harvested);

                if (!isSpecial)
                {
                    var cooldownElCells = GetAllCells(IsCooldown).ToList();
                    foreach (var cell in cooldownElCells)
                    {
                        cell.Element.IterationProcessCooldown();
                    }

                    // The step phase runs the first time the board settles: Step, cooldowns,
                    // infections and EndStep on the field. It then forces one more pass so
                    // anything it changed cascades, and isSimpleHandled stops it running twice.
                    // Example for a swap that makes one match: pass 1 harvests, pass 2 shifts,
                    // pass 3 settles and runs this phase, and pass 4 settles and exits unless
                    // boosters restart the loop.
                    if (!isLoop && !isSimpleHandled)
                    {
                        SetMaxTimeAllCells();

                        var processedStep = new List<ElementBase>();
                        foreach (var cell in _fieldCells.Values)
                        {
                            if (cell.IsEmpty || processedStep.Contains(cell.Element)) continue;

                            cell.Element.Step();
                            processedStep.Add(cell.Element);
                        }

                        ProcessCooldownInElement(false);
                        ProcessCooldownInElement(true);

                        // Infections spread only when Infects is available. With infect cells
                        // present it is made available afterwards, so if it was not, spreading
                        // starts on the next step.
                        var cellsInf = GetAllCells("infects", IsCompareId).ToList();
                        if (cellsInf.Count > 0)
                        {
                            if (Infects.IsAvailable)
                            {
                                Infects.ProcessInfections(this, Match3Repository.GetNode("elements/infects", '/'), cellsInf);
                            }

                            Infects.IsAvailable = true;
                        }

                        var processedEStep = new List<ElementBase>();
                        foreach (var cell in _fieldCells.Values)
                        {
                            if (cell.IsEmpty || processedEStep.Contains(cell.Element)) continue;

                            cell.Element.EndStep();
                            processedEStep.Add(cell.Element);
                        }

                        ProcessBoostersStep();
                        SetMaxTimeAllCells();
                        ResetSpeed();
                        isSimpleHandled = true;
                        isLoop = true;
                    }
                }

                // Once nothing else loops, the boosters may start another pass.
                if (!isLoop)
                {
                    isLoop = ProcessBoostersAllSteps();
                }

                UncheckHarvested();
            }

            // Booster cleanup and element preparation happen only after a real move cycle.
            if (!isSpecial)
            {
                ClearUsedBoosters();
                var prepareEl = GetAllCells(CanPrepare).ToList();
                foreach (var cell in prepareEl)
                {
                    cell.Element.ProcessPrepare();
                }
            }

            // Clears new-element marks and field states and sets the score modifier back to 1 for
            // the next cycle.
            UncheckNew();
            ResetFieldStates();
            _scoreModifier = 1;
        }
    }
}
