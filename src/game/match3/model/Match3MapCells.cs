/*
 * Board-level helpers for scoring, the first fill and the reshuffle, replacing elements in cells,
 * damage targeting, neighbour links and element spawning. InputElement places generated elements
 * and also spawns dropdowns and keeps the action record pointing at replaced elements. SetLinks
 * fills the link arrays that the rest of the class reads. Queries and counters over cells close
 * the file.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.elements;
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using UniLinq;
using UnityEngine;
using EffectBase = Assets.game.match3.model.elements.EffectBase;

namespace Assets.game.match3.model
{
    public partial class Match3Map
    {
        /// <summary>
        /// Each paid move appends a single-key entry, so the log keeps the order of moves.
        /// </summary>
        public void AddActionInGameLog(string action, int[] cell)
        {
            _gameLog.Add(new Dictionary<string, int[]> { { action, cell } });
        }

        /// <summary>
        /// A null element scores nothing. The colour key is the first character of FriendId when it
        /// is a digit, else the element id; e.g. FriendId "3a" gives "3". Three and simple points
        /// are multiplied by the cascade multiplier, then added to the element's score record, to
        /// Score and ScoreSig, and to the first task whose ViewId is score.
        /// </summary>
        public void SetElementScore(string type, ElementBase element, ActionType scoreReason)
        {
            if (element == null)
            {
                return;
            }

            var groupStr = element.FriendId[0].ToString(System.Globalization.CultureInfo.InvariantCulture);
            int group;
            if (!int.TryParse(groupStr, out group))
            {
                groupStr = element.Id;
            }

            var points = ScoresHandler.GetPoints(type);

            if (type == "three" || type == "simple")
            {
                points *= _scoreModifier;
            }


            element.AddScore(scoreReason, new ScoreRecord
            {
                Type = type,
                CellId = element.Cell.Id,
                Color = ScoresHandler.GetColor(groupStr),
                Points = points,
                Shift = element.Center
            });

            AddScore(points);

            var task = Tasks.FirstOrDefault(task2 => task2.ViewId == "score");

            if (task != null)
            {
                task.Inc(points, element);
            }
        }

        public void AddScore(int score)
        {
            Score += score;
            ScoreSig += score;
        }

        /// <summary>
        /// Shifts and spawns until the board is full and stable. It then records which cells held
        /// non-new elements, adds the cells returned by the tuner's second pass, and lets the
        /// skinner box set combinations.
        /// </summary>
        protected void CreateElements()
        {
            ShiftDownMap();

            _presetCells = GetAllCells(cell => !IsNew(cell)).ToList();

            var predefinedCells = _tuner.TuneMapSecondPass(this);

            _presetCells.AddRange(predefinedCells);

            _skinnerBox.SetCombinations();
        }

        /// <summary>
        /// Breaks chains of newly generated elements. Each new element in a chain is replaced by a
        /// random generator id that none of its neighbours holds, until at most maxChain cells of
        /// the chain are left unreplaced; e.g. three cells with maxChain 2 need one replacement.
        /// Elements not flagged new are never changed, and a cell stays as it is when every id is
        /// taken by a neighbour.
        /// </summary>
        public void RemoveChains(List<Chain> chains, int maxChain = 2)
        {
            foreach (var current in chains)
            {
                int i = 0;
                foreach (var index in current)
                {
                    if (!this[index].Element.IsNew)
                        continue;

                    var newSimplColor = string.Empty;

                    List<int> crossCell = this[index].GetCrossLinks();
                    List<string> crossCoors = new List<string>();
                    foreach (var cro in crossCell)
                    {
                        if (cro != -1 && !this[cro].IsEmpty)
                        {
                            crossCoors.Add(this[cro].Element.Id);
                        }
                    }

                    // Ids are drawn without repetition: a rejected id is removed before the next
                    // draw.
                    var elements = ElementsGenerator.Elements.Keys.ToList();
                    while (elements.Count > 0)
                    {
                        var randomInt = FrameworkRandom.FromRange(elements.Count, 0);
                        var newElement = elements[randomInt];
                        if (!crossCoors.Contains(newElement))
                        {
                            newSimplColor = newElement;
                            break;
                        }
                        elements.Remove(newElement);
                    }

                    if (!string.IsNullOrEmpty(newSimplColor))
                    {
                        ChangeElementInCell(index, newSimplColor);
                        this[index].Element.IsNew = false;
                        i++;

                        if (current.Count - i <= maxChain)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The effect is detached before the new element goes in with change = true, so the record
        /// now refers to the new element, and then it is reattached.
        /// </summary>
        public void ChangeElementInCell(int cellId, string elementId = "")
        {
            EffectBase currentEffect = this[cellId].Element.CurrentEffect;
            this[cellId].Element.ClearEffect();
            InputElement(cellId, elementId, true);
            if (currentEffect != null)
            {
                this[cellId].Element.SetEffect(currentEffect);
            }
        }

        /// <summary>
        /// Picks a building target for each damaging chain element and returns the target cell ids,
        /// one per element that got a target. Damaging elements are the simple, damageable ones,
        /// and their crit is reset to 0. Candidates are alive, targetable buildings next to any
        /// chain cell under the same dome, unless ChainsTargetBuilding forces one target and is
        /// then cleared.
        /// </summary>
        public List<int> ChainDamage(List<int> chain, int damageByElement = 1)
        {
            var cellDamages = new List<Match3Cell>();
            foreach (var it in chain)
            {
                var cell = this[it];
                if (!IsSimple(cell) || !CanBeDamaged(cell))
                {
					continue;
				}

				this[it].Element.CritDamage = 0;
				cellDamages.Add(this[it]);
            }

            // On a crit roll, BattleView.CritDamage crit points are handed out one at a time to
            // random damaging elements, so one element can get several.
            if (CheckCrit() && cellDamages.Count > 0)
            {
                for (int i = 0; i < BattleView.CritDamage; i++)
                {
                    cellDamages[FrameworkRandom.FromRange(cellDamages.Count, 0)].Element.CritDamage += 1;
                }
            }

            var damageCells = new List<int>();

            var targets = new List<ElementBase>();

            if (ChainsTargetBuilding == null)
            {
                foreach (var cell in chain)
                {
                    var target = this[cell];

                    foreach (var cross in target.GetCrossLinks())
                    {
                        if (IsAnyBuilding(this[cross]) && target.UnderTheDomeId == this[cross].UnderTheDomeId)
                        {
                            var building = ((BuildingElementBase)this[cross].Element);
                            if (building.Hp > 0 && building.CanAction(ActionType.SetAsTarget) && !targets.Contains(this[cross].Element))
                            {
                                targets.Add(this[cross].Element);
                            }
                        }
                    }
                }
            }
            else
            {
                targets.Add(ChainsTargetBuilding);
                ChainsTargetBuilding = null;
            }

            ElementBase lastChainTarget = null;

            var dealDamageBuildings = new Dictionary<BuildingElementBase, int>();
            // Each element aims at the nearest candidate by straight-line distance in column and
            // row units; e.g. from (2,3) a building at (2,4), distance 1, beats one at (3,5),
            // about 2.24. Damage is tallied per building in steps of damageByElement. Once the
            // tally reaches the building's Hp it drops out, and later elements pick another.
            foreach (var cellDamage in cellDamages)
            {
                var damagePoint = new Vector2(cellDamage.Col, cellDamage.Row);
                var nearestDistance = float.MaxValue;
                ElementBase nearestTarget = null;

                foreach (var target in targets)
                {
                    var targetPoint = new Vector2(target.Cell.Col, target.Cell.Row);
                    var distance = (targetPoint - damagePoint).magnitude;

                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestTarget = target;
                    }
                }

                if (nearestTarget != null)
                {
                    if (cellDamage.Element != null && cellDamage.Element.CanAction(ActionType.Damage))
                    {
                        if (nearestTarget.CanAction(ActionType.GetDamage))
                        {

                            var building = (BuildingElementBase)nearestTarget;
                            if (!dealDamageBuildings.ContainsKey(building))
                            {
                                dealDamageBuildings[building] = 0;
                            }

                            dealDamageBuildings[building] += damageByElement;
                            if (building.Hp <= dealDamageBuildings[building])
                            {
                                targets.Remove(nearestTarget);
                            }
                        }

                        if (IsSimple(cellDamage))
                        {
                            cellDamage.Element.AnimationTarget = new ElementBase.AnimateTarget { TargetElement = nearestTarget, TargetCell = nearestTarget.Cell };
                            lastChainTarget = nearestTarget;
                        }
                    }
                }
                else if (lastChainTarget != null)
                {
                    // With no candidate left, the element still animates towards the last building
                    // assigned in this chain.
                    cellDamage.Element.AnimationTarget = new ElementBase.AnimateTarget { TargetElement = lastChainTarget, TargetCell = lastChainTarget.Cell };
                }

                if (cellDamage.Element != null && cellDamage.Element.AnimationTarget != null && cellDamage.Element.AnimationTarget.TargetCell != null)
                {
                    damageCells.Add(cellDamage.Element.AnimationTarget.TargetCell.Id);
                }
            }

            return damageCells;
        }

        /// <summary>
        /// Reshuffles the board when no move exists. Eligible cells get fresh random elements with
        /// their effects kept, and the original bonus elements go back on random cells. Accidental
        /// chains are broken up, and the whole round repeats until a move exists and no chain
        /// remains. Returns the elements before and after, or null after 50 failed rounds.
        /// </summary>
        public RebuildParams RebuildMap()
        {
            var bonusElements = new List<ElementBase>();

            // Eligible cells hold a simple or bonus element without an effect, or have the
            // immunity effect.
            var effectsCells = GetAllCells(cell => (IsSimple(cell) || IsBonus(cell)) && !IsHasEffect(cell) || IsHasEffect(cell, "immunity")).ToList();
            var prebuildRes = GetElements(effectsCells).ToList();
            foreach (var element in prebuildRes)
            {
                if (element.Category == "bonus")
                {
                    bonusElements.Add(element);
                }
            }

            var oldBuildRes = prebuildRes.ToList();
            var tempCount = 0;

            do
            {
                tempCount++;
                UncheckNew();

                foreach (var cell in effectsCells)
                {
                    EffectBase tempEffect = cell.Element.CurrentEffect;
                    InputElement(cell.Id);
                    cell.Element.SetEffect(tempEffect);
                }

                _skinnerBox.SetCombinations();

                // Each original bonus element is put back on a random eligible cell that does not
                // already hold a bonus.
                foreach (var element in bonusElements)
                {
                    int ras;
                    do
                    {
                        ras = FrameworkRandom.FromRange(effectsCells.Count - 1, 0);
                    }
                    while (IsBonus(effectsCells[ras]));

                    effectsCells[ras].SetElement(element);
                }

                // Reaching this point on the 51st round returns null, which CheckGameplayAbility
                // treats as game over.
                if (tempCount > 50)
                {
                    return null;
                }

                RemoveChains(CheckingForChains());
            }
            while (!CheckFieldAvailable().Any() || CheckingForChains().Any());

            prebuildRes = GetElements(effectsCells).ToList();
            foreach (var element in prebuildRes)
            {
                element.IsNew = false;
            }

            return new RebuildParams(oldBuildRes, prebuildRes);
        }

        /// <summary>
        /// Fills the eight neighbour slots of every cell in reading order: 0 up-left, 1 up, 2
        /// up-right, 3 left, 4 right, 5 down-left, 6 down, 7 down-right, with -1 off the board.
        /// FieldLinks and ElementsLinks start identical; e.g. cell 0 gets -1, -1, -1, -1, 1, -1, 8,
        /// 9.
        /// </summary>
        private void SetLinks()
        {
            foreach (var item in _fieldCells)
            {
                var row = item.Value.Row;
                var col = item.Value.Col;
                var iter = 0;
                for (var i = row - 1; i <= row + 1; i++)
                {
                    for (var j = col - 1; j <= col + 1; j++)
                    {
                        if (i == row && j == col)
                            continue;

                        if (i >= 0 && i < Height && j >= 0 && j < Width)
                        {
                            item.Value.FieldLinks[iter] = KeysMassive[i, j];
                            item.Value.ElementsLinks[iter] = KeysMassive[i, j];
                        }
                        else
                        {
                            item.Value.FieldLinks[iter] = -1;
                            item.Value.ElementsLinks[iter] = -1;
                        }

                        iter++;
                    }
                }
            }
        }

        /// <summary>
        /// Puts a generated element into a cell and flags it new. With no id given, it draws any
        /// generated element during play and only simple ones once victory has been reached.
        /// </summary>
        public void InputElement(int cellId, string colorElement = "", bool change = false)
        {
            string simplecolor;

            if (string.IsNullOrEmpty(colorElement))
            {
                simplecolor = !_complete ? ElementsGenerator.GetRandomElement() : ElementsGenerator.GetRandomSimple();
            }
            else
            {
                simplecolor = colorElement;
            }

            // A creator cell in DropDown mode may spawn a dropdown, at most once per Steps value
            // and only after creation, before game over and with MaxDropdown above 0. The cap on
            // the board is limited to MaxDropdown. Below the cap, a spawn happens once more than
            // _dropdownStepsTrigger turns have passed, e.g. trigger 2 spawns on the third turn. At
            // the cap, the turn counter is reset instead.
            if (this[cellId].IsCreator && GameType == GameTypes.DropDown && _created && !_gameOver && MaxDropdown > 0 && _oldStep != Steps)
            {
                _oldStep = Steps;

                if (!ElementsCount.ContainsKey("dropdown"))
                {
                    ElementsCount["dropdown"] = 0;
                }

                if (MaxDropdown <= _maxDropdownOnField)
                {
                    _maxDropdownOnField = MaxDropdown;
                }

                if (ElementsCount["dropdown"] < _maxDropdownOnField)
                {
                    if (_dropdownSteps > _dropdownStepsTrigger)
                    {
                        ElementsCount["dropdown"]++;
                        simplecolor = "dropdown";
                        _dropdownSteps = 0;
                    }
                }
                else
                {
                    _dropdownSteps = 0;
                }
            }

            var cell = this[cellId];

            var oldUniqueId = 0;
            var inChange = false;

            // Only replacing an existing element with change set patches the record; a fill into
            // an empty cell does not.
            if (!cell.IsEmpty)
            {
                if (change)
                {
                    oldUniqueId = cell.Element.UniqueId;
                    inChange = true;
                }
            }

            cell.SetElement(simplecolor, _elements.GetNode(simplecolor, '/'), new RawNode(), this, false);
            cell.Element.IsNew = true;

            if (inChange)
            {
                ChangeElementInRecord(oldUniqueId, cell.Element);
            }
        }

        /// <summary>
        /// Record entries for the replaced element now point to the new one, which takes over the
        /// old speed, acceleration, destroy timing and start time, so the recorded animation keeps
        /// its values.
        /// </summary>
        public void ChangeElementInRecord(int uniqueId, ElementBase newElement)
        {
            foreach (var record in Record)
            {
                if (record.Element != null && record.Element.UniqueId == uniqueId)
                {
                    float speed = record.Element.Speed;
                    float accelerate = record.Element.Acelerate;
                    float destroyDelay = record.Element.DestroyDelay;
                    float destroyDuration = record.Element.DestroyDuration;
                    float startTime = record.Element.StartTime;

                    record.Element = newElement;
                    record.Element.Speed = speed;
                    record.Element.Acelerate = accelerate;
                    record.Element.DestroyDelay = destroyDelay;
                    record.Element.DestroyDuration = destroyDuration;
                    record.Element.StartTime = startTime;
                }
            }
        }

        /// <summary>
        /// Lazy iterator over _fieldCells; the predicate is evaluated during enumeration against
        /// the board as it is then.
        /// </summary>
        public IEnumerable<Match3Cell> GetAllCells(System.Func<Match3Cell, bool> predicate = null)
        {
            foreach (var cell in _fieldCells)
            {
                if (predicate == null || predicate(cell.Value))
                {
                    yield return cell.Value;
                }
            }
        }

        /// <summary>
        /// Same filter with an extra string argument, e.g. GetAllCells("infects",
        /// IsCompareBaseElement) selects cells whose element's BaseElement is infects.
        /// </summary>
        public IEnumerable<Match3Cell> GetAllCells(string id, System.Func<Match3Cell, string, bool> predicate = null)
        {
            foreach (var cell in _fieldCells)
            {
                if (predicate == null || predicate(cell.Value, id))
                {
                    yield return cell.Value;
                }
            }
        }

        /// <summary>
        /// Skips empty cells and elements of category empty; an element held by several cells is
        /// returned once per cell.
        /// </summary>
        public IEnumerable<ElementBase> GetElements(IEnumerable<Match3Cell> cells)
        {
            foreach (var cell in cells)
            {
                if (!cell.IsEmpty && !IsCategoryOf(cell, "empty"))
                {
                    yield return cell.Element;
                }
            }
        }

        /// <summary>
        /// Distinct elements and triggers on the board, found by enumerating the map's children,
        /// each cast to Match3Cell.
        /// </summary>
        public List<ElementBase> GetAllElements()
        {
            var result = new List<ElementBase>();
            foreach (var cell in this)
            {
                Match3Cell match3Cell = (Match3Cell)cell.Value;
                if (match3Cell.Element != null && !result.Contains(match3Cell.Element))
                {
                    result.Add(match3Cell.Element);
                }
                if (match3Cell.Trigger != null && !result.Contains(match3Cell.Trigger))
                {
                    result.Add(match3Cell.Trigger);
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilt from scratch with one count per occupied cell, so an element held by several
        /// cells is counted once per cell.
        /// </summary>
        public void UpdateElementsCount()
        {
            ElementsCount.Clear();

            foreach (var cell in _fieldCells)
            {
                if (cell.Value.Element == null)
                {
                    continue;
                }

                if (!ElementsCount.ContainsKey(cell.Value.Element.Id))
                {
                    ElementsCount.Add(cell.Value.Element.Id, 1);
                }
                else
                {
                    ElementsCount[cell.Value.Element.Id]++;
                }
			}
		}

        /// <summary>
        /// Adds one harvest for the element's id, and one more in BuildingElementsCount when the
        /// element is a building.
        /// </summary>
        public void HarvestElement(ElementBase element)
        {
            if (HarvestedElementsCount.ContainsKey(element.Id))
            {
                HarvestedElementsCount[element.Id]++;
            }
            else
            {
                HarvestedElementsCount.Add(element.Id, 1);
            }

            if (element is BuildingElementBase)
            {
                if (BuildingElementsCount.ContainsKey(element.Id))
                {
                    BuildingElementsCount[element.Id]++;
                }
                else
                {
                    BuildingElementsCount.Add(element.Id, 1);
                }
            }
        }
    }
}
