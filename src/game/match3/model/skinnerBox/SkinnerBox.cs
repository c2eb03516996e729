/*
 * Steers the difficulty of a match-3 board by quietly recoloring new elements after each player
 * step and after each cascade iteration. Parameters come from a BattleComplexityView; a dynamic
 * view is resolved into a concrete one from game progress, and a temporary or PvP view can
 * override it. IncStep and IncIteration work out whether help or hindering applies and shift the
 * generator weights toward the least common colors. Process, once the field has stopped, either
 * plants ready-made chains and moves or breaks up moves that are about to appear. SetColors and
 * SetCombinations prepare the board at the start, and Destroy detaches the clear-event handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.framework.core;
using assets.framework.core.events;
using assets.framework.core.utils;
using Assets.game.logger;
using Assets.game.match3.model.skinnerBox.chains;
using Assets.game.models.tasks;
using Assets.game.modelsView.pve_maps.zones.battles.cells;
using Assets.game.modelsView.pve_maps.zones.battles.complexity;
using UnityEngine;

namespace Assets.game.match3.model.skinnerBox
{
    /// <summary>
    /// Help and hindering are mutually exclusive once parameters are loaded: FillParams turns help
    /// off whenever hindering is on. Cells recolored during one pass are marked IsModified, and
    /// UncheckModified clears every mark before the next pass.
    /// </summary>
    public class SkinnerBox
    {
        private readonly Match3Map _map;
        private readonly ElementSource _generator;

        public bool HelpEnabled;
        public bool HinderingEnabled;
        private bool _helpOnStartEnabled;
        private bool _hinderOnStartEnabled;

        private bool _isBuildingHelp;
        private bool _isStaticHelp;
        private bool _isStaticHinder;
        private bool _isTargetHinder;
        private bool _isScoreHelp;
        private bool _isPvPComplexity;

        private int _hinderColorsCount;
        private int _helpColorsCount;

        /// <summary>
        /// Counts steps since the rare-color list was last rebuilt; WeightCalcStep resets it to 0
        /// once it reaches _countStepChange.
        /// </summary>
        private int _counterStep;
        /// <summary>
        /// Remaining luck budget; each step subtracts _step, and weight boosts happen only while it
        /// is above zero.
        /// </summary>
        private int _luck;
        private int _step;
        private int _weightStep;
        private int _weightIteration;
        private int _countColor;
        private int _countStepChange;
        private int _overChainsCountHelp;
        private int _rareHelpWeight;
        private int _simpleHelpWeight;
        private int _withoutHelpWeight;
        private int _amountWeightStep;
        private int _hinderingChance;
        private int _rareHelpCountChainsHelp;
        private int _simpleHelpCountChainsHelp;
        private int _overCountChainsHelp;
        private int _chainsCount;
        private int _chainCountMax;
        private int _percentBuildingInStart;
        private int _taskCellsCount;
        private int _percentLastSteps;
        private int _percentTaskComplete;
        /// <summary>
        /// Budget of chains that Process may still plant; help rolls and OverChainsCountHelp add to
        /// it, and HelpChains gives back whatever it did not spend.
        /// </summary>
        private int _counterHelpChains;
        private int _chainCountMin;
        private int _startCountElements;
        private int _lengthBigChain;
        private int _lengthBigChainAfter;

        private bool _isNeedRemoveBigChain;

        /// <summary>
        /// Steps left on a temporary complexity set by SetComplexityOnSteps; -1 means no override
        /// is active, which lets CheckPvpPlayComplexity re-resolve the root view on every
        /// iteration.
        /// </summary>
        private int _otherComplexityCounter = -1;

        /// <summary>
        /// Colors whose generator weight is boosted this step, chosen as the ones with the fewest
        /// cells on the board.
        /// </summary>
        private readonly List<string> _luckTypes = new List<string>();
        private readonly List<int> _elementIgnore = new List<int>();
        /// <summary>
        /// Simple or bonus cells that already existed at the start of the current step;
        /// OnElementClear removes cells as they are cleared, so only survivors remain as help
        /// targets.
        /// </summary>
        private readonly List<Match3Cell> _oldElementsInSteps = new List<Match3Cell>();
        private readonly WeghtProbability _weghtProbability;

        private float _maxMapTime;
        private BattleComplexityView _currentComplexityView;
        private readonly BattleComplexityView _rootComplexityView;
        private readonly AvailableChains _availableChains;

        /// <summary>
        /// Deduplicated priority cells of every cell that has a task, refreshed by StaticHelp and
        /// StaticHinder and used by the target-based help and hindering.
        /// </summary>
        private List<Match3Cell> _newTargets = new List<Match3Cell>();

        /// <summary>
        /// Subscribes to cell-clear events so _oldElementsInSteps stays current, then loads
        /// parameters from the root complexity, resolving it first if it is dynamic.
        /// </summary>
        public SkinnerBox(Match3Map map, ElementSource generator, BattleComplexityView complexityView)
        {
            _map = map;
            _generator = generator;
            _rootComplexityView = complexityView;
            _availableChains = new AvailableChains(_map);
            _weghtProbability = new WeghtProbability(_map.FrameworkRandom);
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.eClear, OnElementClear,
                "*Match3MapEventListener -> AttachEvents");

            _counterStep = 0;
            UpdateComplexity(_rootComplexityView);
        }

        /// <summary>
        /// For a dynamic view, it turns progress into a 0–100 value and picks the entry with the
        /// largest key that does not exceed it. For example, keys 0, 30 and 60 with progress 45
        /// select key 30. An id with no matching view only logs an error and leaves the current
        /// parameters unchanged.
        /// </summary>
        private void UpdateComplexity(BattleComplexityView complexity)
        {
            var active = complexity;
            if (complexity.IsDynamic)
            {
                var stepProgress = 0;
                switch (complexity.DynamicComplexityType)
                {
                    case "fuuu":
                        stepProgress = _map.GamePercentComplete();
                        break;
                    case "steps":
                        if (_map.GameType != GameTypes.Time)
                        {
                            // Step-based progress is the share of GameValue already spent, capped
                            // at 1; for example, 15 spent of 30 gives 0.5, which becomes 50.
                            // Time-limited games use the overall completion percentage instead.
                            var steps = Mathf.Min(_map.SpentSteps / (float) _map.BattleView.GameValue, 1);
                            stepProgress = (int) (steps * 100);
                        }
                        else
                        {
                            stepProgress = _map.GamePercentComplete();
                        }

                        break;
                }

                var maxStep = 0;
                // maxStep starts at 0, so when no key is positive and no greater than the
                // progress, the entry stored under key 0 is used.
                foreach (var step in complexity.DynamicComplexityIds.Keys)
                {
                    if (step <= stepProgress && step > maxStep)
                    {
                        maxStep = step;
                    }
                }

                if (!_map.StateManager.Views.BattleComplexitiesView.Exist(complexity.DynamicComplexityIds[maxStep]))
                {
                    GameLogger.LogError("Complexity incorrect!");
                    return;
                }

                active = _map.StateManager.Views.BattleComplexitiesView[complexity.DynamicComplexityIds[maxStep]];
            }

            FillParams(active);
        }

        /// <summary>
        /// Copies every tuning value from the given view into fields. Returning early when the view
        /// is already current means repeated calls on each iteration cost nothing and do not
        /// re-register the weights below.
        /// </summary>
        private void FillParams(BattleComplexityView complexity)
        {
            if (complexity == _currentComplexityView)
            {
                return;
            }

            GameLogger.Log("Complexity = " + complexity.Id);

            _currentComplexityView = complexity;
            _lengthBigChain = complexity.LengthBigChain;
            _lengthBigChainAfter = complexity.LengthBigChainAfter;
            _isNeedRemoveBigChain = complexity.IsNeedRemoveBigChain > 0;

            _luck = complexity.Luck;
            _step = complexity.Step;
            _weightStep = complexity.WeightStep;
            _weightIteration = complexity.WeightIteration;
            _countColor = complexity.CountColor;
            _countStepChange = complexity.CountStepChange;
            _overChainsCountHelp = complexity.OverChainsCountHelp;
            _overCountChainsHelp = complexity.OverCountChainsHelp;
            _simpleHelpCountChainsHelp = complexity.SimpleHelpCountChainsHelp;
            _rareHelpCountChainsHelp = complexity.RareHelpCountChainsHelp;
            _rareHelpWeight = complexity.RareHelpWeight;
            _simpleHelpWeight = complexity.SimpleHelpWeight;
            _withoutHelpWeight = complexity.WithoutHelpWeight;
            HelpEnabled = complexity.HelpEnabled > 0;
            _helpOnStartEnabled = complexity.HelpOnStartEnabled > 0;
            HinderingEnabled = complexity.HinderingEnabled > 0;
            _hinderOnStartEnabled = complexity.HinderOnStartEnabled > 0;
            _isTargetHinder = complexity.HinderTargets > 0;
            _isBuildingHelp = complexity.BuildingHelpOnStart > 0;
            _hinderingChance = complexity.HinderingChance;
            _hinderColorsCount = complexity.HinderColorsCount;
            _helpColorsCount = complexity.HelpColorsCount;
            _percentLastSteps = complexity.PercentLastSteps;
            _percentTaskComplete = complexity.PercentTaskComplete;
            _percentBuildingInStart = complexity.PercentBuildingInStart;
            _chainCountMax = complexity.StartHelpMaxCombinationCount;
            _chainCountMin = complexity.StartHelpMinCombinationCount;
            _startCountElements = complexity.StartCountElements;

            // Hindering takes precedence over help, and hindering at start takes precedence over
            // help at start, whatever the view sets.
            if (HinderingEnabled)
            {
                HelpEnabled = false;
            }

            if (_hinderOnStartEnabled)
            {
                _helpOnStartEnabled = false;
            }

            // These three names must match the case labels in IncStep; a "without" roll matches no
            // case there, so it grants no extra chains.
            _weghtProbability.AddWeight("rare", _rareHelpWeight);
            _weghtProbability.AddWeight("simple", _simpleHelpWeight);
            _weghtProbability.AddWeight("without", _withoutHelpWeight);
        }

        /// <summary>
        /// Call once per player step. It snapshots the old cells, ends an expired temporary
        /// complexity, adjusts generator weights and then decides on help or hindering for this
        /// step.
        /// </summary>
        public void IncStep()
        {
            // Cells not flagged new that are simple or bonus are the board's survivors at the
            // start of the step; HelpChains later tries to extend chains from them.
            _oldElementsInSteps.Clear();
            var oldElements = _map.GetAllCells(obj => !_map.IsNew(obj) && (_map.IsSimple(obj) || _map.IsBonus(obj)))
                .ToList();
            _oldElementsInSteps.AddRange(oldElements);

            // Counter trace: SetComplexityOnSteps(view, 2) leaves 2. The next IncStep lowers it to
            // 1, the one after lowers it to 0, and the third restores the root view and leaves -1.
            if (_otherComplexityCounter == 0)
            {
                UpdateComplexity(_rootComplexityView);
            }

            _otherComplexityCounter--;

            // The weight update runs before the help checks, so it applies even when neither help
            // nor hindering is enabled.
            WeightCalcStep();
            if (HelpEnabled)
            {
                StaticHelp();
                // A weighted roll between rare, simple and no help adds the matching number of
                // chains to _counterHelpChains; Process spends them once the field stops.
                var rand = _weghtProbability.GetRandom().ToString();
                switch (rand)
                {
                    case "rare":
                        RareHelp();
                        break;
                    case "simple":
                        SimpleHelp();
                        break;
                }
            }

            if (HinderingEnabled)
            {
                StaticHinder();
            }
        }

        /// <summary>
        /// Applies an override complexity right away and keeps it for the given number of IncStep
        /// calls, after which the root view is resolved again.
        /// </summary>
        public void SetComplexityOnSteps(BattleComplexityView complexity, int stepsCount)
        {
            UpdateComplexity(complexity);
            _otherComplexityCounter = stepsCount;
        }

        /// <summary>
        /// Sets _isStaticHinder from how close the game is to its end. In score mode only the step
        /// percentage counts. In task mode the remaining task count is checked first and the step
        /// percentage is used only when no task percentage is set. When neither threshold is set,
        /// the flag keeps its last value.
        /// </summary>
        private void StaticHinder()
        {
            if (_isScoreHelp)
            {
                if (_percentLastSteps > 0)
                {
                    // Integer percent of _map.Steps against GameValue; for example, 3 of 30 gives
                    // 10, so a _percentLastSteps of 10 turns hindering on.
                    var lose = _map.Steps * 100 / _map.BattleView.GameValue;
                    _isStaticHinder = lose <= _percentLastSteps;
                }
            }
            else
            {
                int taskCount;
                _newTargets = GetTaskCell(out taskCount);

                if (_percentTaskComplete > 0)
                {
                    // Threshold from the task count taken at setup; for example, 80 percent
                    // complete with 20 tasks at start gives 20 * 20 / 100 = 4, so hindering starts
                    // once 4 or fewer tasks remain.
                    var taskPercent = (100 - _percentTaskComplete) * _taskCellsCount / 100;
                    _isStaticHinder = taskCount <= taskPercent;
                }
                else if (_percentLastSteps > 0)
                {
                    var lose = _map.Steps * 100 / _map.BattleView.GameValue;
                    _isStaticHinder = lose <= _percentLastSteps;
                }
            }
        }

        /// <summary>
        /// Call once per cascade iteration with the number of chains it produced. It may leave the
        /// PvP start complexity, fades the per-step weight boost, and refreshes the help and hinder
        /// flags.
        /// </summary>
        public void IncIteration(int chainsCount)
        {
            _chainsCount = chainsCount;

            // This runs before the help checks so that parameters from a newly resolved complexity
            // apply in this same iteration.
            CheckPvpPlayComplexity();

            WeightCalcIteration();
            if (HelpEnabled)
            {
                StaticHelp(true);
                // The extra help triggers only when the chain count equals the threshold exactly,
                // not when it exceeds it.
                if (_chainsCount == _overChainsCountHelp)
                {
                    OverChainsCountHelp();
                }
            }

            if (HinderingEnabled)
            {
                StaticHinder();
            }
        }

        /// <summary>
        /// Does nothing until fieldStop is true, which means the board has settled. It then spends
        /// help budget, keeps at least one move available, applies hindering, and clears the
        /// IsModified marks. Big chains are removed only when neither help nor hindering is active.
        /// </summary>
        public void Process(bool fieldStop)
        {
            if (fieldStop)
            {
                _maxMapTime = _map.MaxTime();
                if (HelpEnabled)
                {
                    // Whether help budget existed before this pass is captured here, because
                    // HelpChains below changes _counterHelpChains.
                    var idDoHelp = _counterHelpChains > 0;
                    if (_isStaticHelp)
                    {
                        if (_isScoreHelp)
                        {
                            // 999 serves as a practically unlimited budget, so score-mode static
                            // help plants a chain from every eligible cell.
                            HelpChains(999);
                        }
                        else
                        {
                            TargetHelp();
                        }

                        _counterHelpChains = 0;
                    }
                    else if (idDoHelp)
                    {
                        // Whatever part of the budget could not be placed carries over to the next
                        // stop.
                        _counterHelpChains = HelpChains(_counterHelpChains);
                    }

                    var chains = _map.CheckingForChains();
                    var availableChains = _map.CheckFieldAvailable();
                    // A fresh combination is planted only when no move is available and either no
                    // chain is ready or no help was attempted in this pass.
                    if ((chains.Count == 0 || (!_isStaticHelp && !idDoHelp)) && availableChains.Count == 0)
                    {
                        SetCombinationAtFreeField();
                    }
                }

                if (HinderingEnabled && _isStaticHinder)
                {
                    if (_isTargetHinder)
                    {
                        TargetChainHinder();
                        TargetCombinationHinder();
                    }
                    else
                    {
                        // Without targets, one existing move is kept: its cells are marked not
                        // new, so HinderCombinations counts all of them as fixed and skips that
                        // move. If no move exists, one is created first.
                        var available = _map.CheckFieldAvailable();
                        if (available.Count > 0)
                        {
                            var rand = _map.FrameworkRandom.FromRange(available.Count);
                            var ch = available[rand];
                            foreach (var id in ch.Cells)
                            {
                                _map[id].Element.IsNew = false;
                            }
                        }
                        else
                        {
                            SetNRandomCombinations(1);
                        }

                        // The second call reads CheckFieldAvailable again, so it acts on the moves
                        // that are available after the first call's recoloring.
                        HinderCombinations();
                        HinderCombinations();
                    }
                }

                UncheckModified();
                // Big-chain trimming is reserved for fields where neither help nor hindering is
                // active.
                if (_isNeedRemoveBigChain == false || HelpEnabled || HinderingEnabled)
                {
                    return;
                }

                RemoveAllChain(_lengthBigChain, _lengthBigChainAfter);
            }
        }

        /// <summary>
        /// Removes every ready chain that contains at least one task target cell, so a cascade
        /// cannot complete targets for free.
        /// </summary>
        private void TargetChainHinder()
        {
            var chains = _map.CheckingForChains();
            var parsedChains = _map.ParsChains(chains);
            var listForRemove = new List<Chain>();
            foreach (var chain in parsedChains)
            {
                foreach (var cellId in chain)
                {
                    // Once one cell of the chain matches, the chain is queued and the inner loop
                    // stops, so each chain is added only once.
                    if (!_newTargets.Contains(_map[cellId]))
                    {
                        continue;
                    }

                    listForRemove.Add(chain);
                    break;
                }
            }

            _map.RemoveChains(listForRemove);
        }

        /// <summary>
        /// Breaks only the available moves that touch a task target.
        /// </summary>
        private void TargetCombinationHinder()
        {
            HinderCombinations(_newTargets);
        }

        /// <summary>
        /// Registers the colors for this battle with weight 100 each. Colors preset on map cells
        /// come first; hinder and help settings then adjust the count, and the remainder is drawn
        /// at random from the unused colors. For example, ColorsCount 4 with one preset color
        /// leaves 3; a hinder count of 1 gives 4, because 3 + 1 &lt; 5 remaining; four more are
        /// then drawn from the 5 left.
        /// </summary>
        public void SetColors()
        {
            var allColors = new List<string>() {"0", "1", "2", "3", "4", "5"};
            var colors = allColors;
            // A ColorsCount of zero or less means that all six colors are used.
            var colorsCount = _map.BattleView.ColorsCount <= 0 ? colors.Count : _map.BattleView.ColorsCount;
            for (var i = 0; i < Match3Map.Width * Match3Map.Height; i++)
            {
                var id = i.ToString();
                if (!_map.BattleView.MapCells.Exist(id))
                {
                    continue;
                }

                var cell = _map.BattleView.MapCells[id];
                var element = cell.Element;
                // colors and allColors are the same list, so a color removed after its first
                // preset occurrence fails this check later; a repeated preset color is registered
                // and counted only once.
                if (!allColors.Contains(element))
                {
                    continue;
                }

                _map.ElementsGenerator.AddElement(element, 100);
                colors.Remove(element);
                colorsCount--;
            }

            // Hindering adds colors only while the total stays below the number still unused; more
            // colors make matches rarer.
            if (HinderingEnabled && _hinderColorsCount > 0 && colorsCount + _hinderColorsCount < colors.Count)
            {
                colorsCount += _hinderColorsCount;
            }

            // Help removes colors only if at least 3 remain.
            if (HelpEnabled && _helpColorsCount > 0 && colorsCount - _helpColorsCount >= 3)
            {
                colorsCount -= _helpColorsCount;
            }

            for (; colorsCount > 0; colorsCount--)
            {
                var cellElementName = colors[_map.FrameworkRandom.FromRange(colors.Count)];
                _map.ElementsGenerator.AddElement(cellElementName, 100);
                colors.Remove(cellElementName);
            }
        }

        /// <summary>
        /// Sets _isStaticHelp, which switches Process to planting chains without any budget limit.
        /// When called from an iteration it runs only if static help is already on, so iterations
        /// can turn it off but never on.
        /// </summary>
        private void StaticHelp(bool isIteration = false)
        {
            if (isIteration && !_isStaticHelp)
            {
                return;
            }

            if (_isScoreHelp)
            {
                if (_percentLastSteps > 0)
                {
                    var lose = _map.Steps * 100 / _map.BattleView.GameValue;
                    // Score-mode help also needs the score to be below the first star threshold,
                    // Stars[0].
                    _isStaticHelp = lose <= _percentLastSteps && _map.Score < _map.Stars[0];
                }
            }
            else
            {
                int taskCount;
                _newTargets = GetTaskCell(out taskCount);

                if (_percentTaskComplete > 0)
                {
                    var taskPercent = (100 - _percentTaskComplete) * _taskCellsCount / 100;
                    // Task-mode help stops once no tasks remain (taskCount 0), even when the
                    // threshold is met.
                    _isStaticHelp = taskCount <= taskPercent && taskCount > 0;
                }
                else if (_percentLastSteps > 0)
                {
                    var lose = _map.Steps * 100 / _map.BattleView.GameValue;
                    _isStaticHelp = lose <= _percentLastSteps && _newTargets.Count > 0;
                }
            }
        }

        /// <summary>
        /// Adds the bonus only while the current budget is below the threshold, so repeated
        /// triggers cannot grow it without limit.
        /// </summary>
        private void OverChainsCountHelp()
        {
            if (_counterHelpChains < _overChainsCountHelp)
            {
                _counterHelpChains += _overCountChainsHelp;
            }
        }

        private void SimpleHelp()
        {
            _counterHelpChains += _simpleHelpCountChainsHelp;
        }

        private void RareHelp()
        {
            _counterHelpChains += _rareHelpCountChainsHelp;
        }

        /// <summary>
        /// Handler for the map's clear event: it drops the cleared cell from the survivor list, so
        /// help never builds from a cell that is gone.
        /// </summary>
        private void OnElementClear(CoreParams param, IModelParams mparam)
        {
            var cell = param.stack.GetSelf<Match3Cell>();
            _oldElementsInSteps.Remove(cell);
        }

        /// <summary>
        /// Removes every ready chain longer than countCellChain and passes countCellAfter through
        /// to the map's RemoveChains.
        /// </summary>
        private void RemoveAllChain(int countCellChain, int countCellAfter)
        {
            var chains = _map.CheckingForChains();
            var parsedChains = _map.ParsChains(chains);
            var listForRemove = new List<Chain>();
            foreach (var chain in parsedChains)
            {
                if (chain.Count <= countCellChain)
                {
                    continue;
                }

                listForRemove.Add(chain);
            }

            _map.RemoveChains(listForRemove, countCellAfter);
        }

        /// <summary>
        /// Used when the settled field has no move. It plants combinations next to buildings, with
        /// a percentage derived from the share of new simple cells. It then removes any ready chain
        /// of three or more and, if that leaves no move, plants one random combination.
        /// </summary>
        private void SetCombinationAtFreeField()
        {
            var emptyCount =
                _map.GetAllCells(
                        obj => _map.IsNew(obj) && _map.IsSimple(obj))
                    .ToList();
            // Example: 36 new simple cells gives 36 / 72 = 0.5, which requests combinations around
            // 50 percent of the eligible buildings.
            var perc = emptyCount.Count / 72f;
            if (!SetNearBuildingCombinations((int) (perc * 100)))
            {
                return;
            }

            RemoveAllChain(2, 2);
            var v = _map.CheckFieldAvailable();
            if (v.Count != 0)
            {
                return;
            }

            SetNRandomCombinations(1);
        }

        /// <summary>
        /// For each new cell, every color that appears in a ready chain cell cross-linked to it
        /// goes into the cell's BlockedColor. Later recoloring then avoids giving the cell a color
        /// that would join that chain.
        /// </summary>
        private void SetBlockedColors()
        {
            var chains = _map.CheckingForChains();
            var list = _map.GetAllCells(_map.IsNew).ToList();
            foreach (var cell in list)
            {
                // The list of cross-linked ids is only read here; it is compared against each
                // chain cell id.
                var notUsedIds = cell.GetCrossLinks();
                foreach (var chain in chains)
                {
                    foreach (var chId in chain)
                    {
                        if (!notUsedIds.Contains(chId))
                        {
                            continue;
                        }

                        var chColor = _map[chId].Element.FriendId;
                        if (!cell.Element.BlockedColor.Contains(chColor))
                        {
                            cell.Element.BlockedColor.Add(chColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once per step it lowers the luck budget and, while luck remains, adds _weightStep to the
        /// rarest colors, so they spawn more often. It always returns true.
        /// </summary>
        public bool WeightCalcStep()
        {
            // Luck trace: luck 10 with step 3 goes 7, 4, 1, 0, and then the boost stops for good.
            _luck = Mathf.Max(0, _luck - _step);

            _elementIgnore.Clear();

            // The generator is rebalanced before any boost is added; the boost for this step is
            // tracked in _amountWeightStep so that iterations can remove it.
            _generator.RebalanceWeight();
            _amountWeightStep = 0;
            if (_luck > 0)
            {
                _amountWeightStep += _weightStep;
                // The rare-color list is rebuilt on each step until the counter reaches
                // _countStepChange; on the following step the counter resets and the previous list
                // is reused. With _countStepChange = 2, the list is rebuilt on two steps out of
                // every three.
                if (_counterStep < _countStepChange)
                {
                    _counterStep++;
                    // Counts the board cells that are friends of each generator element.
                    var dictFriendId = new Dictionary<string, int>();
                    foreach (var elementRecord in _generator.Elements)
                    {
                        var countElements =
                            _map.GetAllCells(elementRecord.Key, _map.IsFriendOf).Count();
                        dictFriendId[elementRecord.Key] = countElements;
                    }

                    var resSlFriends = dictFriendId.ToList();
                    // Sorts in ascending order, so the colors with the fewest cells come first.
                    resSlFriends.Sort((firstPair, nextPair) =>
                        1 * firstPair.Value.CompareTo(nextPair.Value));

                    _luckTypes.Clear();
                    var countSelected = 0;
                    foreach (var pair in resSlFriends)
                    {
                        // Only the first _countColor entries, which are the rarest colors, are
                        // kept.
                        if (countSelected < _countColor)
                        {
                            _luckTypes.Add(pair.Key);
                        }

                        countSelected++;
                    }
                }
                else
                {
                    _counterStep = 0;
                }

                foreach (var itemName in _luckTypes)
                {
                    _generator.AddWeight(itemName, _weightStep);
                }
            }

            return true;
        }

        /// <summary>
        /// Fades the step's weight boost by up to _weightIteration per cascade iteration. For
        /// example, with a boost of 30 and an iteration value of 10, the boost is removed over
        /// three iterations, after which this method returns at once.
        /// </summary>
        private void WeightCalcIteration()
        {
            if (_amountWeightStep <= 0)
            {
                return;
            }

            var lastValueWeight = _amountWeightStep;
            // Only the amount actually removed is taken away, so the weights never drop more than
            // was added.
            _amountWeightStep = Mathf.Max(0, (_amountWeightStep - _weightIteration));
            var weightElements = lastValueWeight - _amountWeightStep;
            foreach (var item in _luckTypes)
            {
                _generator.AddWeight(item, -weightElements);
            }
        }

        /// <summary>
        /// Breaks available moves by recoloring one free cell in each: a new cell not yet modified
        /// in this pass. Moves whose three cells are all fixed are left intact. When targets are
        /// given, only moves that touch a target are broken.
        /// </summary>
        private void HinderCombinations(List<Match3Cell> targets = null)
        {
            var isTargets = targets != null;
            var chains = _map.CheckFieldAvailable();
            var listAvCh = new List<ChainAvailable>();
            foreach (var ch in chains)
            {
                var countNotNewForCells = 0;
                var isHaveTarget = false;
                foreach (var id in ch.Cells)
                {
                    // A cell counts as fixed when it has already been changed in this pass or is
                    // not new.
                    if (_map[id].IsModified || !_map[id].Element.IsNew)
                    {
                        countNotNewForCells++;
                    }

                    if (isTargets && targets.Contains(_map[id]))
                    {
                        isHaveTarget = true;
                    }
                }

                // A count of 3 means every cell of the move is fixed, so nothing in it can be
                // recolored.
                if (countNotNewForCells == 3 || (isTargets && isHaveTarget == false))
                {
                    continue;
                }

                listAvCh.Add(ch);
            }

            // Each listed move loses at most one cell: the loop breaks after the first recolor and
            // skips moves with no usable color.
            foreach (var ch in listAvCh)
            {
                foreach (var id in ch.Cells)
                {
                    var cell = _map[id];
                    if (cell.IsModified || !cell.Element.IsNew)
                    {
                        continue;
                    }

                    // Candidate colors exclude the cell's blocked colors, the colors of
                    // cross-linked simple or bonus neighbours (shifting bonuses aside), and the
                    // cell's own current color.
                    var listColors = _map.ElementsGenerator.Elements.Keys.ToList();
                    foreach (var color in cell.Element.BlockedColor)
                    {
                        listColors.Remove(color);
                    }

                    foreach (var crossId in cell.GetCrossLinks())
                    {
                        var crossCell = _map[crossId];
                        if (!_map.IsSimple(crossCell) &&
                            (!_map.IsBonus(crossCell) || crossCell.Element.Id == "shifting"))
                        {
                            continue;
                        }

                        listColors.Remove(crossCell.Element.FriendId);
                    }

                    listColors.Remove(cell.Element.FriendId);
                    var lsBlockedColor = new List<string>(cell.Element.BlockedColor)
                    {
                        cell.Element.FriendId
                    };
                    if (listColors.Count == 0)
                    {
                        continue;
                    }

                    var newColor = listColors[_map.FrameworkRandom.FromRange(listColors.Count)];
                    _map.ChangeElementInCell(cell.Id, newColor);
                    // The previous color is added to BlockedColor, so later passes will not give
                    // the cell that color again.
                    cell.Element.BlockedColor.AddRange(lsBlockedColor);
                    break;
                }
            }
        }

        /// <summary>
        /// Switches the box to hindering for the rest of the game, regardless of the complexity
        /// settings.
        /// </summary>
        public void HinderOnGamover()
        {
            HelpEnabled = false;
            HinderingEnabled = true;
        }

        /// <summary>
        /// Setup after the board is first filled. It plants the starting combinations, clears the
        /// marks, removes every ready chain so the board starts without matches, and records the
        /// task count that later percentages are measured against.
        /// </summary>
        public void SetCombinations()
        {
            StartComplexity();
            UncheckModified();
            HinderAllChains();
            // The returned cells are ignored; only the task count is stored in _taskCellsCount.
            GetTaskCell(out _taskCellsCount);

            // A battle with no tasks at the start is treated as score-based from then on.
            if (_taskCellsCount == 0)
            {
                _isScoreHelp = true;
            }
        }

        private void HinderAllChains()
        {
            var chains = _map.CheckingForChains();
            _map.RemoveChains(chains);
        }

        /// <summary>
        /// Builds a text grid row by row from KeysMassive: simple cells show their FriendId and
        /// every other cell shows -1.
        /// </summary>
        private void DebugField()
        {
            var res = string.Empty;
            for (var i = 0; i < Match3Map.Height; i++)
            {
                for (var j = 0; j < Match3Map.Width; j++)
                {
                    var cell = _map[_map.KeysMassive[i, j]];
                    if (_map.IsSimple(cell))
                    {
                        res += ("  " + cell.Element.FriendId);
                    }
                    else
                    {
                        res += " -1";
                    }
                }

                res += ("\n");
            }
        }

        /// <summary>
        /// Outside PvE battles, when a "start_pvp_complexity" view exists and the board holds fewer
        /// simple or bonus elements than its StartCountElements, it switches to that view and
        /// plants building combinations. It returns true when it did so.
        /// </summary>
        private bool PvpStartComplexity()
        {
            if (_map.BattleType == GameTypes.PvEBattle)
            {
                return false;
            }

            if (!_map.StateManager.Views.BattleComplexitiesView.Exist("start_pvp_complexity"))
            {
                return false;
            }

            var complexity = _map.StateManager.Views.BattleComplexitiesView["start_pvp_complexity"];
            var startCountElements = complexity.StartCountElements;
            var cells = _map.GetAllCells(cell => _map.IsSimple(cell) || _map.IsBonus(cell)).ToList();

            if (cells.Count < startCountElements)
            {
                _isPvPComplexity = true;
                UpdateComplexity(complexity);
                SetNearBuildingCombinations(complexity.PercentBuildingInStart);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on each iteration. In PvP start mode it returns to the root view once the element
        /// count reaches the active StartCountElements. Otherwise it re-resolves the root view
        /// whenever no temporary override is running.
        /// </summary>
        private void CheckPvpPlayComplexity()
        {
            if (_isPvPComplexity)
            {
                var cells = _map.GetAllCells(cell => _map.IsSimple(cell) || _map.IsBonus(cell)).ToList();
                if (cells.Count < _startCountElements)
                {
                    return;
                }

                _isPvPComplexity = false;
                UpdateComplexity(_rootComplexityView);
            }
            else if (_otherComplexityCounter < 0)
            {
                UpdateComplexity(_rootComplexityView);
            }
        }

        /// <summary>
        /// Chooses the opening layout in priority order: PvP start complexity, help at start,
        /// hinder at start, and otherwise two random combinations.
        /// </summary>
        private void StartComplexity()
        {
            if (PvpStartComplexity())
            {
                return;
            }

            // Help at start plants up to the maximum number of combinations, around buildings or
            // at random, and then breaks moves twice with HinderCombinations.
            if (_helpOnStartEnabled)
            {
                if (_isBuildingHelp)
                {
                    SetNearBuildingCombinations(_percentBuildingInStart);
                }
                else
                {
                    SetNRandomCombinations(_chainCountMax);
                }

                HinderCombinations();
                HinderCombinations();
                return;
            }

            // Hinder at start plants only the minimum number of combinations before breaking
            // moves.
            if (_hinderOnStartEnabled)
            {
                SetNRandomCombinations(_chainCountMin);
                HinderCombinations();
                HinderCombinations();
                return;
            }

            SetNRandomCombinations(2);
        }

        /// <summary>
        /// Targets the cells that survived since the start of the step and returns the unspent part
        /// of the budget.
        /// </summary>
        private int HelpChains(int count)
        {
            return HelpChain(count, _oldElementsInSteps);
        }

        /// <summary>
        /// Walks every map cell that is not empty and sums the tasks that match its element and its
        /// trigger into taskCount. It returns the priority cells of those objects without
        /// duplicates, in first-seen order.
        /// </summary>
        private List<Match3Cell> GetTaskCell(out int taskCount)
        {
            taskCount = 0;

            var cells = new List<Match3Cell>();
            foreach (var pair in _map)
            {
                var cell = pair.Value as Match3Cell;
                if (!_map.NotEmpty(cell))
                {
                    continue;
                }

                var tasks = _map.TasksExist(cell.Element);
                if (tasks.Count > 0)
                {
                    taskCount += tasks.Count;
                    cells.AddRange(cell.Element.GetPriorityCells());
                }

                // A cell without a trigger adds only its element's tasks.
                if (cell.Trigger == null)
                {
                    continue;
                }

                tasks = _map.TasksExist(cell.Trigger);

                if (tasks.Count <= 0)
                {
                    continue;
                }

                taskCount += tasks.Count;
                cells.AddRange(cell.Trigger.GetPriorityCells());
            }

            var clearSlCells = new List<Match3Cell>();
            foreach (var cell in cells)
            {
                if (!clearSlCells.Contains(cell))
                {
                    clearSlCells.Add(cell);
                }
            }

            return clearSlCells;
        }

        /// <summary>
        /// Plants a chain from each target cell it can, with a budget of 999, and returns how many
        /// chains were placed.
        /// </summary>
        private int TargetHelp()
        {
            var res = HelpChain(999, _newTargets);
            return 999 - res;
        }

        /// <summary>
        /// Plants up to countChains chains, first from the given target cells and then from all
        /// surviving cells in descending Id order, and returns how much of the budget is left. It
        /// returns the budget unchanged when there are no new cells or when the new cell with the
        /// largest Id lies in row 0.
        /// </summary>
        private int HelpChain(int countChains, List<Match3Cell> targetCells)
        {
            var newCells = _map.GetAllCells(_map.IsNew).ToList();
            if (newCells.Count == 0)
            {
                return countChains;
            }

            newCells.Sort((cell, match3Cell) => cell.Id.CompareTo(match3Cell.Id));
            if (newCells.Last().Row == 0)
            {
                return countChains;
            }

            var isChanged = false;
            var oldElementsInSteps =
                _map.GetAllCells(obj => !_map.IsNew(obj) && (_map.IsSimple(obj) || _map.IsBonus(obj))).ToList();
            oldElementsInSteps.Sort((cell, match3Cell) => -1 * cell.Id.CompareTo(match3Cell.Id));

            var targetCellsClone = new List<Match3Cell>(targetCells);
            var resultChain = new List<AvailableChain>();

            // The budget goes to target cells first; failed cells cost nothing.
            foreach (var cell in targetCellsClone)
            {
                if (countChains <= 0)
                {
                    break;
                }

                var combination = SetChainForCell(cell.Id);
                if (combination == null)
                {
                    continue;
                }

                isChanged = true;
                resultChain.Add(combination);
                countChains--;
            }

            // Surviving cells are recomputed here, not taken from the parameter, so with
            // HelpChains the same cells can be visited twice.
            foreach (var cell in oldElementsInSteps)
            {
                if (countChains <= 0)
                {
                    break;
                }

                var combination = SetChainForCell(cell.Id);
                if (combination == null)
                {
                    continue;
                }

                isChanged = true;
                resultChain.Add(combination);
                countChains--;
            }

            // After any placement, ready chains longer than 5 are removed and 5 is passed through
            // to RemoveChains.
            if (isChanged)
            {
                RemoveAllChain(5, 5);
            }

            // Cells in planted chains are marked not new, so later recoloring in
            // HinderCombinations treats them as fixed.
            foreach (var chain in resultChain)
            {
                foreach (var cell in chain.CellsChain)
                {
                    cell.Element.IsNew = false;
                }
            }

            SetBlockedColors();
            UncheckModified();
            return countChains;
        }

        /// <summary>
        /// Clears IsModified on every map cell; it must run between passes, because the placement
        /// and hinder methods treat modified cells as fixed.
        /// </summary>
        private void UncheckModified()
        {
            foreach (var pair in _map)
            {
                var cell = pair.Value as Match3Cell;
                cell.IsModified = false;
            }
        }

        /// <summary>
        /// Makes up to count attempts, each on a random new cell. A failed attempt still uses up an
        /// iteration and leaves the cell eligible, so the number planted can be less than count. It
        /// returns true if at least one combination was planted.
        /// </summary>
        public bool SetNRandomCombinations(int count)
        {
            var isTrue = false;
            var newCells = _map.GetAllCells(_map.IsNew).ToList();
            for (var i = 0; i < count && newCells.Count > 0; i++)
            {
                var cellInd = _map.FrameworkRandom.FromRange(newCells.Count);
                var cell = newCells[cellInd];

                var combination = SetCombinationForCell(cell);
                if (combination == null)
                {
                    continue;
                }

                newCells.Remove(cell);

                isTrue = true;
            }

            return isTrue;
        }

        /// <summary>
        /// Plants combinations on cells cross-linked to buildings; outside PvE only buildings with
        /// more than 1 HP qualify. At least one building is targeted when percent is above zero;
        /// for example, 30 percent of 5 buildings gives 150 / 100 = 1. Each building is tried once,
        /// even if all of its neighbours fail.
        /// </summary>
        public bool SetNearBuildingCombinations(int percent)
        {
            var isTrue = false;
            var cells = _map.GetAllCells(cell => _map.IsAnyBuilding(cell) &&
                                                 (_map.BattleType == GameTypes.PvEBattle ||
                                                  (_map.BattleType != GameTypes.PvEBattle &&
                                                   _map.IsAnyBuildingMore1Hp(cell)))).ToList();
            var countBuildings = Mathf.Max((percent * cells.Count / 100), 1);
            while (countBuildings > 0 && cells.Count > 0 && percent > 0)
            {
                var cell = cells[_map.FrameworkRandom.FromRange(cells.Count)];
                var indexes = cell.GetCrossLinks();
                // Random neighbours are tried one at a time, and a neighbour is dropped when no
                // combination fits it.
                while (indexes.Count > 0)
                {
                    var index = indexes[_map.FrameworkRandom.FromRange(indexes.Count)];
                    var combination = SetCombinationForCell(_map[index]);
                    if (combination != null)
                    {
                        isTrue = true;
                        countBuildings--;
                        break;
                    }

                    indexes.Remove(index);
                }

                cells.Remove(cell);
            }

            return isTrue;
        }

        /// <summary>
        /// Colors an AvailableChain: the CellsCombination cells receive canColor and CellTo
        /// receives a different color. Every failure check returns false before any cell changes,
        /// so the caller can try another candidate on an untouched board. On success, all of these
        /// cells are marked IsModified.
        /// </summary>
        private bool SetColorChain(AvailableChain chain)
        {
            var canColor = chain.Color;

            string newColor;
            // A free CellTo gets a random color that is not blocked, not used by a fixed
            // cross-linked neighbour, and not the combination color.
            if (chain.CellTo.Element.IsNew && !chain.CellTo.IsModified)
            {
                var availableColors = _map.ElementsGenerator.Elements.Keys.ToList();
                foreach (var color in chain.CellTo.Element.BlockedColor)
                {
                    availableColors.Remove(color);
                }

                foreach (var crossId in chain.CellTo.GetCrossLinks())
                {
                    var crossCell = _map[crossId];
                    if (!_map.IsSimple(crossCell) &&
                        (!_map.IsBonus(crossCell) || crossCell.Element.Id == "shifting"))
                    {
                        continue;
                    }

                    if (!crossCell.Element.IsNew || crossCell.IsModified)
                    {
                        availableColors.Remove(crossCell.Element.FriendId);
                    }
                }

                if (!string.IsNullOrEmpty(canColor))
                {
                    availableColors.Remove(canColor);
                }

                if (availableColors.Count == 0)
                {
                    return false;
                }

                newColor = availableColors[_map.FrameworkRandom.FromRange(availableColors.Count)];
            }
            else
            {
                // A fixed CellTo keeps its current color, which must differ from the combination
                // color.
                newColor = chain.CellTo.Element.FriendId;
                if (newColor == canColor)
                {
                    return false;
                }
            }

            // With no preset combination color, one is drawn that avoids the blocked colors of
            // free combination cells, the colors of fixed neighbours, and CellTo's color.
            if (string.IsNullOrEmpty(canColor))
            {
                var availableColors = _map.ElementsGenerator.Elements.Keys.ToList();
                var currentColors = new List<string>();
                foreach (var cell in chain.CellsCombination)
                {
                    if (cell.Element.IsNew && !cell.IsModified)
                    {
                        currentColors.AddRange(cell.Element.BlockedColor);
                    }

                    foreach (var crossId in cell.GetCrossLinks())
                    {
                        var crossCell = _map[crossId];
                        if (!_map.IsSimple(crossCell) &&
                            (!_map.IsBonus(crossCell) || crossCell.Element.Id == "shifting"))
                        {
                            continue;
                        }

                        if (!crossCell.Element.IsNew || crossCell.IsModified)
                        {
                            currentColors.Add(crossCell.Element.FriendId);
                        }
                    }
                }

                foreach (var crossFriendId in currentColors)
                {
                    availableColors.Remove(crossFriendId);
                }

                availableColors.Remove(newColor);
                if (availableColors.Count == 0)
                {
                    return false;
                }

                canColor = availableColors[_map.FrameworkRandom.FromRange(availableColors.Count)];
            }

            // The chain is rejected if any simple or bonus neighbour outside the combination
            // already has the combination color.
            foreach (var cell in chain.CellsCombination)
            {
                var crossIds = cell.GetCrossLinks();
                foreach (var crossId in crossIds)
                {
                    var crossCell = _map[crossId];

                    if (chain.CellsCombination.Contains(crossCell))
                    {
                        continue;
                    }

                    if ((!_map.IsSimple(crossCell) &&
                         (!_map.IsBonus(crossCell) || crossCell.Element.Id == "shifting")) ||
                        crossCell.Element.FriendId != canColor)
                    {
                        continue;
                    }

                    return false;
                }
            }

            // Only free cells are repainted, but all of them are marked modified so later
            // placements in this pass treat them as fixed.
            foreach (var cell in chain.CellsCombination)
            {
                if (cell.Element.IsNew && !cell.IsModified)
                {
                    _map.ChangeElementInCell(cell.Id, canColor);
                }

                cell.IsModified = true;
            }

            if (chain.CellTo.Element.IsNew && !chain.CellTo.IsModified)
            {
                _map.ChangeElementInCell(chain.CellTo.Id, newColor);
            }

            chain.CellTo.IsModified = true;
            return true;
        }

        /// <summary>
        /// Picks random candidate combinations for the cell until SetColorChain succeeds; a failed
        /// candidate is dropped, and null is returned once none remain.
        /// </summary>
        private AvailableChain SetCombinationForCell(Match3Cell cell)
        {
            var availableChains = _availableChains.GetAvailableCombinations(cell);
            if (availableChains.Count == 0)
            {
                return null;
            }

            var chain = availableChains[_map.FrameworkRandom.FromRange(availableChains.Count)];
            while (!SetColorChain(chain))
            {
                availableChains.Remove(chain);
                if (availableChains.Count == 0)
                {
                    return null;
                }

                chain = availableChains[_map.FrameworkRandom.FromRange(availableChains.Count)];
            }

            return chain;
        }

        /// <summary>
        /// Plants a chain through the cell at the given Id, choosing among candidates computed with
        /// the field's max time. Candidates containing a bonus are skipped, and horizontal chains
        /// are preferred unless the start cell is in row 0. It returns null when nothing fits.
        /// </summary>
        private AvailableChain SetChainForCell(int i)
        {
            var startCell = _map[i];
            var availableChains = _availableChains.GetAvailableChains(startCell, _maxMapTime).ToList();
            if (availableChains.Count == 0)
            {
                return null;
            }

            var hchains = new List<AvailableChain>();
            var vchains = new List<AvailableChain>();
            var leftchains = new List<AvailableChain>();
            foreach (var chain in availableChains)
            {
                var isBonusOnChain = false;
                foreach (var cell in chain.CellsChain)
                {
                    if (_map.IsBonus(cell))
                    {
                        isBonusOnChain = true;
                    }
                }

                if (isBonusOnChain)
                {
                    continue;
                }

                if (chain.Direction == "h")
                {
                    hchains.Add(chain);
                }
                else
                {
                    vchains.Add(chain);
                }
            }

            AvailableChain chosenChain;
            if (leftchains.Count > 0)
            {
                chosenChain = leftchains[_map.FrameworkRandom.FromRange(leftchains.Count)];
            }
            else if (hchains.Count > 0 && startCell.Row != 0)
            {
                chosenChain = hchains[_map.FrameworkRandom.FromRange(hchains.Count)];
            }
            else if (vchains.Count > 0)
            {
                chosenChain = vchains[_map.FrameworkRandom.FromRange(vchains.Count)];
            }
            else
            {
                return null;
            }

            // The chain's own color is used when it has one; otherwise a random simple color comes
            // from the generator.
            var color = !string.IsNullOrEmpty(chosenChain.ColorChain)
                ? chosenChain.ColorChain
                : _map.ElementsGenerator.GetRandomSimple();

            // If any free cell has the chosen color blocked, the whole chain is refused before any
            // cell is painted.
            foreach (var cellInChain in chosenChain.CellsChain)
            {
                if (cellInChain.Element.IsNew && !cellInChain.IsModified &&
                    cellInChain.Element.BlockedColor.Contains(color))
                {
                    return null;
                }
            }

            foreach (var cellInChain in chosenChain.CellsChain)
            {
                if (cellInChain.Element.IsNew && !cellInChain.IsModified)
                {
                    _map.ChangeElementInCell(cellInChain.Id, color);
                }

                cellInChain.IsModified = true;
            }

            return chosenChain;
        }

        /// <summary>
        /// Removes the clear-event subscription made in the constructor; without this call the map
        /// keeps invoking OnElementClear on this instance.
        /// </summary>
        public void Destroy()
        {
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.eClear, OnElementClear);
        }
    }
}
