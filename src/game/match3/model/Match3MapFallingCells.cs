/*
 * Board mechanics: gravity and refilling, chain detection and merging, the search for possible
 * moves and for moves that make bonuses, falling flags, and the cell predicates used across the
 * map. Cells are reached through KeysMassive and the link arrays from SetLinks, where slot 1 is
 * the cell above, 3 left, 4 right and 6 below, and -1 marks the edge. Chain searches stop at
 * elements still flagged as falling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.models.tasks;
using assets.framework.core.events;
using assets.framework.core.repositories;
using UnityEngine;

namespace Assets.game.match3.model
{
    public partial class Match3Map
    {
        /// <summary>
        /// Repeats gravity passes until one moves nothing; used for the first fill.
        /// </summary>
        private void ShiftDownMap()
        {
            while (!ShiftDownMapIteration()) { }
        }

        /// <summary>
        /// One gravity pass from the bottom row up. An occupied cell is marked standing. An empty
        /// cell is filled by the first option that applies: a new element if it is a creator with
        /// UnderTheDomeId 0, the element at its teleport entry, or the element directly above.
        /// Failing those, and only when nothing can fall straight down (CheckFallingDown), it takes
        /// an element diagonally from up-left, then up-right, when the cell beside it on that side
        /// is occupied. Each move goes to Record. Returns true only if nothing moved.
        /// </summary>
        protected bool ShiftDownMapIteration()
        {
            var tempBool = true;

            for (var i = Height - 1; i >= 0; i--)
            {
                for (var j = 0; j < Width; j++)
                {
                    var key = KeysMassive[i, j];
                    // downLeftKey and downRightKey read slots 0 and 2, the up-left and up-right
                    // cells; the El values read slots 3 and 4, the left and right cells.
                    var upKey = this[key].FieldLinks[1];
                    var downLeftKey = this[key].FieldLinks[0];
                    var downRightKey = this[key].FieldLinks[2];
                    var downLeftKeyEl = this[key].ElementsLinks[3];
                    var downRightKeyEl = this[key].ElementsLinks[4];

                    if (!this[key].IsEmpty)
                    {
                        this[key].Element.State = ElementState.Stands;
                        continue;
                    }

                    if (this[key].IsCreator && this[key].UnderTheDomeId == 0)
                    {
                        InputElement(key);
                        this[key].Element.Speed = StartSpeed;
                        this[key].Element.State = ElementState.Falling;
                        Record.RecordSorting(this[key].Element, key, key, LinkDirection.Up, true);
                        tempBool = false;
                    }
                    else if (this[key].IsTeleport && this[key].Id == this[key].OutCell.Id &&
                                CanMove(this[key].InCell) && this[key].UnderTheDomeId == this[key].InCell.UnderTheDomeId)
                    {
                        this[key].InCell.Element.State = ElementState.Falling;
                        Record.RecordTeleport(this[key].InCell.Element, key, this[key].InCell.Id);
                        this[key].SetElement(this[key].InCell.Element);
                        this[key].InCell.ClearElement();
                        tempBool = false;
                    }
                    else if (upKey != -1 && CanMove(this[upKey]) && this[key].UnderTheDomeId == this[upKey].UnderTheDomeId)
                    {
                        this[upKey].Element.State = ElementState.Falling;
                        Record.RecordSorting(this[upKey].Element, key, upKey, LinkDirection.Up);
                        this[key].SetElement(this[upKey].Element);
                        this[upKey].ClearElement();
                        tempBool = false;
                    }
                    else if (!CheckFallingDown(key))
                    {
                        if (downLeftKeyEl != -1 && !this[downLeftKeyEl].IsEmpty && downLeftKey != -1 &&
                                CanMove(this[downLeftKey]) && this[key].UnderTheDomeId == this[downLeftKey].UnderTheDomeId)
                        {
                            int upLeftKey = this[downLeftKey].ElementsLinks[6];
                            if (upLeftKey != -1 && !this[upLeftKey].IsEmpty)
                            {
                                this[downLeftKey].Element.State = ElementState.Falling;
                                Record.RecordSorting(this[downLeftKey].Element, key, downLeftKey, LinkDirection.UpLeft);
                                this[key].SetElement(this[downLeftKey].Element);
                                this[downLeftKey].ClearElement();
                                tempBool = false;
                            }
                        }
                        else if (downRightKeyEl != -1 && !this[downRightKeyEl].IsEmpty && downRightKey != -1 &&
                                    CanMove(this[downRightKey]) && this[key].UnderTheDomeId == this[downRightKey].UnderTheDomeId)
                        {
                            int upRightKey = this[downRightKey].ElementsLinks[6];
                            if (upRightKey != -1 && !this[upRightKey].IsEmpty)
                            {
                                this[downRightKey].Element.State = ElementState.Falling;
                                Record.RecordSorting(this[downRightKey].Element, key, downRightKey, LinkDirection.UpRight);
                                this[key].SetElement(this[downRightKey].Element);
                                this[downRightKey].ClearElement();
                                tempBool = false;
                            }
                        }
                    }
                }
            }

            return tempBool;
        }

        private bool CheckCrit()
        {
            return _critProbability.GetRandom().ToString() == "crit";
        }

        /// <summary>
        /// Walks upwards from the cell over empty cells, starting at the teleport entry when the
        /// cell is a teleport exit. Returns true when the first occupied cell holds a movable
        /// non-building under the same dome, or when an empty creator under the same dome comes
        /// first. Returns false at the top edge.
        /// </summary>
        private bool CheckFallingDown(int key)
        {
            var downKey = this[key].IsTeleport && this[key].Id == this[key].OutCell.Id ? this[key].InCell.Id : this[key].ElementsLinks[1];
            while (downKey != -1)
            {
                var iteration = this[downKey];
                if (iteration.IsEmpty)
                {
                    if (iteration.IsCreator && this[key].UnderTheDomeId == iteration.UnderTheDomeId)
                    {
                        return true;
                    }

                    downKey = iteration.IsTeleport && iteration.Id == iteration.OutCell.Id ? iteration.InCell.Id : iteration.ElementsLinks[1];
                }
                else
                {
                    return CanMove(iteration) && !IsAnyBuilding(iteration) && this[key].UnderTheDomeId == iteration.UnderTheDomeId;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans column by column, top to bottom, and collects runs of three or more matching
        /// elements going down or right. A cell already in a found run starts a new search only in
        /// a direction where it does not match its left or upper neighbour, so runs are taken from
        /// their first cell and not again from the middle. A cell can end up in one horizontal and
        /// one vertical run; ParsChains merges those.
        /// </summary>
        public List<Chain> CheckingForChains()
        {
            List<Chain> possiblChainsList = new List<Chain>();

            for (var j = 0; j < Width; j++)
            {
                for (var i = 0; i < Height; i++)
                {
                    int key = KeysMassive[i, j];
                    // keyDown and keyRight hold the upper and left neighbours (slots 1 and 3),
                    // which show whether the cell continues a run from above or from the left.
                    int keyDown = this[key].ElementsLinks[1];
                    int keyRight = this[key].ElementsLinks[3];

                    if (!CanChain(this[key]))
                        continue;

                    bool notNew = false;
                    foreach (var it in possiblChainsList)
                    {
                        if (it.Contains(key))
                        {
                            notNew = true;
                        }
                    }

                    if (!notNew)
                    {
                        SearchDown(i, j, ref possiblChainsList);
                        SearchToRight(i, j, ref possiblChainsList);
                    }
                    else
                    {
                        if (keyRight != -1)
                        {
                            if (!IsCompare(this[key], this[keyRight]))
                            {
                                SearchToRight(i, j, ref possiblChainsList);
                            }
                        }
                        else
                        {
                            SearchToRight(i, j, ref possiblChainsList);
                        }

                        if (keyDown != -1)
                        {
                            if (!IsCompare(this[key], this[keyDown]))
                            {
                                SearchDown(i, j, ref possiblChainsList);
                            }
                        }
                        else
                        {
                            SearchDown(i, j, ref possiblChainsList);
                        }
                    }
                }
            }

            return possiblChainsList;
        }

        /// <summary>
        /// Follows slot 6 down from row i while elements match, stopping before a falling element;
        /// e.g. rows 2, 3 and 4 of a column make a chain, and fewer than three cells are dropped.
        /// </summary>
        private void SearchDown(int i, int j, ref List<Chain> container)
        {
            var t = i;
            var key = KeysMassive[t, j];
            var keyDown = this[key].ElementsLinks[6];

            Chain temp = new Chain();
            temp.Add(key);

            while (keyDown != -1 && IsCompare(this[key], this[keyDown]))
            {
                if (this[keyDown].Element.State == ElementState.Falling)
                    break;
                temp.Add(keyDown);
                t += 1;
                key = KeysMassive[t, j];
                keyDown = this[key].ElementsLinks[6];
            }

            if (temp.Count > 2)
            {
                container.Add(temp);
            } else
            {
                temp.Clear();
            }
        }

        /// <summary>
        /// Same as SearchDown along slot 4 to the right.
        /// </summary>
        private void SearchToRight(int i, int j, ref List<Chain> container)
        {
            var t = j;
            var key = KeysMassive[i, t];
            var keyRight = this[key].ElementsLinks[4];

            Chain temp = new Chain();
            temp.Add(key);

            while (keyRight != -1 && IsCompare(this[key], this[keyRight]))
            {
                if (this[keyRight].Element.State == ElementState.Falling)
                    break;
                temp.Add(keyRight);
                t += 1;
                key = KeysMassive[i, t];
                keyRight = this[key].ElementsLinks[4];
            }

            if (temp.Count > 2)
            {
                container.Add(temp);
            } else
            {
                temp.Clear();
            }
        }

        /// <summary>
        /// Merges chains that share a cell into one chain, with the shared cell swapped to index 0,
        /// and types it Cross, or Five when either part is longer than four. A merged chain keeps
        /// absorbing further crossing chains, and merged chains are removed from the input list.
        /// Unmerged chains are typed by length: 3 Three, 4 Four, more Five. E.g. [10, 11, 12] and
        /// [3, 11, 19] share 11: appending [3, 19] gives [10, 11, 12, 3, 19], and the swap gives
        /// [11, 10, 12, 3, 19].
        /// </summary>
        public List<Chain> ParsChains(List<Chain> chains)
        {
            var list = chains;
            var result = new List<Chain>();
            var stop = false;
            while (!stop)
            {
                stop = true;
                for (int i = 0; list.Count > i; i++)
                {
                    var item = list[i];
                    var crossball = 0;
                    var typeOfcChain = ChainType.Cross;
                    List<int> cross = null;
                    while (true)
                    {
                        var crossI = GetCrossChain(list, item, ref crossball, ref typeOfcChain);

                        if (crossI != null)
                        {
                            i = 0;
                            crossI.Remove(crossball);
                            item.AddRange(crossI);
                            var index = item.IndexOf(crossball);

                            var tempInt = item[0];
                            item[0] = item[index];
                            item[index] = tempInt;

                            list.Remove(item);
                            list.Remove(crossI);

                            cross = crossI;
                            stop = false;
                            continue;
                        }
                        if (cross != null)
                        {
                            item.TypeOfChain = typeOfcChain;
                            result.Add(item);
                        }
                        break;
                    }
                }
            }

            foreach (var item in list)
            {
                if (item.Count == 3)
                {
                    item.TypeOfChain = ChainType.Three;
                }
                else if (item.Count == 4)
                {
                    item.TypeOfChain = ChainType.Four;
                }
                else
                {
                    item.TypeOfChain = ChainType.Five;
                }
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Returns the first other chain sharing a cell with item and reports that cell through
        /// crossball. typeOfcChain becomes Five when either chain is longer than four and is
        /// otherwise left as passed.
        /// </summary>
        private Chain GetCrossChain(IEnumerable<Chain> conteiner, ICollection<int> item, ref int crossball, ref ChainType typeOfcChain)
        {
            foreach (var it in conteiner)
            {
                if (it.Equals(item))
                    continue;
                foreach (var cell in it)
                {
                    if (item.Contains(cell))
                    {
                        if (it.Count > 4 || item.Count > 4)
                        {
                            typeOfcChain = ChainType.Five;
                        }
                        crossball = cell;
                        return it;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lists every move that would make a match, plus every direct interaction between
        /// neighbours; CheckGameplayAbility reshuffles when the list is empty. Each three-cell move
        /// names the cells of the future line, the cell whose element moves (CellFrom) and the cell
        /// it moves into (CellTo).
        /// </summary>
        public List<ChainAvailable> CheckFieldAvailable()
        {
            List<ChainAvailable> possiblChainsList = new List<ChainAvailable>();

            foreach (var item in _fieldCells)
            {
                var cell = item.Value;

                if (!CanChain(cell))
                    continue;

                var key = cell.Id;
                var right = cell.ElementsLinks[4];
                var right2 = -1;
                var up = -1;
                var down = -1;

                #region sequFour
                // Pattern X X _ horizontally. The cell beyond the pair can take a match from
                // above, right or below it, and the cell left of the pair from above, left or
                // below it.
                if (right != -1)
                {
                    if (IsCompare(cell, this[right]))
                    {
                        right2 = right;
                        right = this[right2].ElementsLinks[4];
                        if (right != -1)
                        {
                            up = this[right].ElementsLinks[1];
                            TryAddToAvailable(cell, right2, right, up, ref possiblChainsList);

                            down = this[right].ElementsLinks[4];
                            TryAddToAvailable(cell, right2, right, down, ref possiblChainsList);

                            var downDown = this[right].ElementsLinks[6];
                            TryAddToAvailable(cell, right2, right, downDown, ref possiblChainsList);
                        }

                        var downLeft = this[key].ElementsLinks[3];
                        if (downLeft != -1)
                        {
                            down = this[downLeft].ElementsLinks[1];
                            TryAddToAvailable(cell, right2, downLeft, down, ref possiblChainsList);

                            down = this[downLeft].ElementsLinks[3];
                            TryAddToAvailable(cell, right2, downLeft, down, ref possiblChainsList);

                            down = this[downLeft].ElementsLinks[6];
                            TryAddToAvailable(cell, right2, downLeft, down, ref possiblChainsList);
                        }
                    }
                }

                // Pattern X X _ vertically. The cell below the pair can take a match from its
                // left, below or right, and the cell above the pair from its left, above or right.
                var down2 = cell.ElementsLinks[6];
                if (down2 != -1)
                {
                    if (IsCompare(cell, this[down2]))
                    {
                        down = down2;
                        down2 = this[down].ElementsLinks[6];

                        if (down2 != -1)
                        {
                            var swapDown = this[down2].ElementsLinks[3];
                            TryAddToAvailable(cell, down, down2, swapDown, ref possiblChainsList);

                            var IgnoreD1 = this[down2].ElementsLinks[6];
                            TryAddToAvailable(cell, down, down2, IgnoreD1, ref possiblChainsList);

                            var swapRight = this[down2].ElementsLinks[4];
                            TryAddToAvailable(cell, down, down2, swapRight, ref possiblChainsList);
                        }

                        var downRight = this[key].ElementsLinks[1];
                        if (downRight != -1)
                        {
                            var swap = this[downRight].ElementsLinks[3];
                            TryAddToAvailable(cell, down, downRight, swap, ref possiblChainsList);

                            var IgnoreD = this[downRight].ElementsLinks[1];
                            TryAddToAvailable(cell, down, downRight, IgnoreD, ref possiblChainsList);

                            var swapRightD = this[downRight].ElementsLinks[4];
                            TryAddToAvailable(cell, down, downRight, swapRightD, ref possiblChainsList);
                        }
                    }
                }

                #endregion

                #region sequThree
                // Pattern X _ X: a horizontal gap can be filled from above or below it, a vertical
                // gap from its left or right.
                right = cell.ElementsLinks[4];
                if (right != -1)
                {
                    var tempRight = right;
                    right = this[tempRight].ElementsLinks[4];
                    if (right != -1 && IsCompare(cell, this[right]))
                    {
                        right2 = right;
                        var tempUp = this[tempRight].ElementsLinks[1];
                        TryAddToAvailable(cell, right2, tempRight, tempUp, ref possiblChainsList);

                        var tempDown = this[tempRight].ElementsLinks[6];
                        TryAddToAvailable(cell, right2, tempRight, tempDown, ref possiblChainsList);
                    }
                }

                down = cell.ElementsLinks[6];
                if (down != -1)
                {
                    var tempDown = down;
                    down = this[tempDown].ElementsLinks[6];
                    if (down != -1 && IsCompare(cell, this[down]))
                    {
                        down2 = down;
                        var tempLeft = this[tempDown].ElementsLinks[3];
                        TryAddToAvailable(cell, down2, tempDown, tempLeft, ref possiblChainsList);

                        var tempRight = this[tempDown].ElementsLinks[4];
                        TryAddToAvailable(cell, down2, tempDown, tempRight, ref possiblChainsList);
                    }
                }

                #endregion
            }

            // Each occupied cell is paired with its lower and right neighbours for interactions,
            // which need no matching colours.
            for (var j = 0; j < Width; j++)
            {
                for (var i = 0; i < Height; i++)
                {
                    int key = KeysMassive[i, j];
                    if (this[key].IsEmpty)
                    {
                        continue;
                    }

                    AddPossibleInteraction(key, this[key].ElementsLinks[6], ref possiblChainsList);
                    AddPossibleInteraction(key, this[key].ElementsLinks[4], ref possiblChainsList);
                }
            }

            return possiblChainsList;
        }

        /// <summary>
        /// Adds a two-cell entry flagged IsInteraction when the first element accepts the second
        /// cell; an empty or off-board neighbour is skipped.
        /// </summary>
        private void AddPossibleInteraction(int key, int keyDown, ref List<ChainAvailable> possiblChainsList)
        {
            if (keyDown == -1 || this[keyDown].IsEmpty)
            {
                return;
            }

            if (this[key].Element.CheckInteraction(this[keyDown]))
            {
                var chainAvailable = new ChainAvailable
                {
                    Cells = new List<int> { key, keyDown },
                    CellFrom = key,
                    CellTo = keyDown,
                    IsInteraction = true
                };
                possiblChainsList.Add(chainAvailable);
            }
        }

        /// <summary>
        /// Keeps the three-cell moves that would make a line longer than three. From CellTo it
        /// counts matches along the move link (kept only if at least 2). It then adds 1 for the
        /// moved element and the matches in the other cross directions, excluding the link and its
        /// reverse. E.g. side runs of 2 and 1 give 1 + 2 + 1 = 4, stored in ChainLength.
        /// </summary>
        public List<ChainAvailable> GetBonusAvalableChains(List<ChainAvailable> availables)
        {
            var bonusAvailables = new List<ChainAvailable>();
            foreach (var item in availables)
            {
                if (item.Cells.Count < 3)
                    continue;

                var cross = this[item.CellFrom].CheckCrossLink(this[item.CellTo]);
                var cross2 = this[item.CellTo].CheckCrossLink(this[item.CellFrom]);

                var currentCell = this[item.CellTo];

                var count = CheckDirection(item, currentCell, cross);

                if (count < 2)
                {
                    count = 0;
                }

                var directions = Match3Cell.CrossDirections;
                directions.Remove(cross.Value);
                directions.Remove(cross2.Value);

                var count1 = 1;
                foreach (var direction in directions)
                {
                    count1 += CheckDirection(item, currentCell, direction);
                }

                var finalCount = count1 + count;

                if (finalCount > 3)
                {
                    item.ChainLength = finalCount;
                    bonusAvailables.Add(item);
                }
            }

            return bonusAvailables;
        }

        /// <summary>
        /// Counts consecutive cells beyond currentCell along one link slot whose elements match
        /// CellFrom's, not counting currentCell itself; e.g. two matches then a different element
        /// give 2.
        /// </summary>
        private int CheckDirection(ChainAvailable chainAvailable, Match3Cell currentCell, LinkDirection? dragDirection)
        {
            var result = 0;

            while (currentCell.ElementsLinks[(int)dragDirection] != -1)
            {
                var key = currentCell.ElementsLinks[(int)dragDirection];
                var compareCell = this[key];

                if (IsCompare(compareCell, this[chainAvailable.CellFrom]))
                {
                    currentCell = compareCell;
                    result++;
                }
                else
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a move when the element at from could go into to and line up with cell and second.
        /// from must match cell, both cells must be movable and switchable, and they must share a
        /// dome. A from of -1 is ignored.
        /// </summary>
        private void TryAddToAvailable(Match3Cell cell, int second, int to, int from, ref List<ChainAvailable> possiblChainsList)
        {
            if (from != -1 &&
                CanMove(this[from]) && CanSwitch(this[from]) &&
                CanMove(this[to]) && CanSwitch(this[to]) && IsCompare(cell, this[from]) && this[from].UnderTheDomeId == this[to].UnderTheDomeId)
            {
                var chainAvailable = new ChainAvailable
                {
                    Cells = new List<int> { cell.Id, second, from },
                    CellFrom = from,
                    CellTo = to
                };
                possiblChainsList.Add(chainAvailable);
            }
        }

        /// <summary>
        /// Works column by column from the bottom. Once a cell's lower neighbour holds a marked
        /// element that does not match it, that cell and the occupied cells above it are flagged
        /// falling. The run stops at a cell that cannot move, or one whose lower, lower-right and
        /// lower-left neighbours all lie under another dome.
        /// </summary>
        public void SetFallingCells()
        {
            foreach (var col in Cols)
            {
                var tempBool = false;

                for (var i = Rows.Count - 1; i >= 0; i--)
                {
                    if (this[col[i]].IsEmpty)
                    {
                        continue;
                    }

                    if (CheckFallingPosible(col[i], LinkDirection.Down))
                    {
                        tempBool = true;
                    }

                    if (!CanMove(this[col[i]]) || (CrossingDome(col[i], LinkDirection.Down) && CrossingDome(col[i], LinkDirection.DownRight) && CrossingDome(col[i], LinkDirection.DownLeft)))
                    {
                        tempBool = false;
                    }

                    if (tempBool)
                    {
                        this[col[i]].Element.State = ElementState.Falling;
                    }
                }
            }
        }

        /// <summary>
        /// True when the neighbour in that direction exists and lies under a different dome; false
        /// at the edge.
        /// </summary>
        private bool CrossingDome(int cellId, LinkDirection direction)
        {
            var cellDownId = this[cellId].FieldLinks[(int)direction];
            return cellDownId != -1 && !(this[cellId].UnderTheDomeId == this[cellDownId].UnderTheDomeId);
        }

        /// <summary>
        /// True when the neighbour in that direction holds a marked element that does not match
        /// this cell's.
        /// </summary>
        private bool CheckFallingPosible(int cellId, LinkDirection direction)
        {
            var cellDownId = this[cellId].FieldLinks[(int)direction];
            return cellDownId != -1 && !this[cellDownId].IsEmpty && this[cellDownId].Element.Marked && !IsCompare(this[cellId], this[cellDownId]);
        }

        public void UncheckNew()
        {
            var cells = GetAllCells(IsNew);
            foreach (var cell in cells)
            {
                cell.Element.IsNew = false;
            }
        }

        /// <summary>
        /// Only occupied cells have IsHarvested cleared.
        /// </summary>
        protected void UncheckHarvested()
        {
            foreach (var item in this)
            {
                var cell = (Match3Cell)item.Value;
                if (!cell.IsEmpty)
                {
                    cell.IsHarvested = false;
                }
            }
        }

        public bool IsNew(Match3Cell match3Cell)
        {
            return !match3Cell.IsEmpty && match3Cell.Element.IsNew;
        }

        public bool IsTypeOf(Match3Cell cell, string type)
        {
            return !cell.IsEmpty && cell.Element.Type == type;
        }

        public bool IsCategoryOf(Match3Cell cell, string category)
        {
            return !cell.IsEmpty && cell.Element.Category == category;
        }

        public bool IsCompareId(Match3Cell cell, string id)
        {
            return !cell.IsEmpty && cell.Element.Id == id;
        }

        public bool IsCompareBaseElement(Match3Cell cell, string id)
        {
            return !cell.IsEmpty && cell.Element.BaseElement == id;
        }

        public bool IsFriendOf(Match3Cell cell, string id)
        {
            return !cell.IsEmpty && cell.Element.FriendId == id;
        }

        public bool IsHasEffect(Match3Cell cell)
        {
            return !cell.IsEmpty && cell.Element.CurrentEffect != null;
        }

        public bool IsHasEffect(Match3Cell cell, string effectId)
        {
            return !cell.IsEmpty && cell.Element.CurrentEffect != null && cell.Element.CurrentEffect.Id == effectId;
        }

        public bool CanMakeEffect(Match3Cell cell, string effectId)
        {
            return !cell.IsEmpty && cell.Element is BuildingElementBase && (cell.Element as BuildingElementBase).SettedEffectId == effectId;
        }

        public bool IsBonus(Match3Cell cell)
        {
            return !cell.IsEmpty && cell.Element.Category == "bonus";
        }

        public bool IsDropdown(Match3Cell cell)
        {
            return !cell.IsEmpty && cell.Element.Category == "dropdown";
        }

        public bool IsBoarding(Match3Cell cell)
        {
            return !cell.IsEmpty && cell.Element.Category == "boarding";
        }

        public bool IsSimple(Match3Cell match3Cell)
        {
            return IsTypeOf(match3Cell, "simple");
        }

        public bool IsAnyBuilding(Match3Cell cell)
        {
            return !cell.IsEmpty && cell.Element is BuildingElementBase;
        }

        /// <summary>
        /// Unlike the other predicates it does not test IsEmpty; a missing or non-building element
        /// fails the cast and gives false.
        /// </summary>
        public bool IsAnyBuildingMore1Hp(Match3Cell cell)
        {
            var building = cell.Element as BuildingElementBase;
            return building != null && building.MaxHp > 1;
        }

        /// <summary>
        /// Counts both building and defence_building categories.
        /// </summary>
        public bool IsBuilding(Match3Cell cell)
        {
            return !cell.IsEmpty && (IsCategoryOf(cell, "building") || IsCategoryOf(cell, "defence_building"));
        }

        public bool IsDefenceBuilding(Match3Cell cell)
        {
            return !cell.IsEmpty && IsCategoryOf(cell, "defence_building");
        }

        public bool IsStone(Match3Cell cell)
        {
            return IsTypeOf(cell, "stone");
        }

        public bool IsSpikeTrap(Match3Cell cell)
        {
            return IsTypeOf(cell, "spike_trap");
        }

        public bool IsDropDown(Match3Cell match3Cell)
        {
            return !match3Cell.IsEmpty && match3Cell.Element.Category == "dropdown";
        }

        /// <summary>
        /// Requires an occupied cell that is not of category empty, holding a simple or bonus
        /// element with no effect or only tutorial_selected, on a cell that allows both damage and
        /// destruction.
        /// </summary>
        public bool CanBeATarget(Match3Cell match3Cell)
        {
            return NotEmpty(match3Cell) && (match3Cell.Element.Category == "simple" || match3Cell.Element.Category == "bonus") && (IsHasEffect(match3Cell, "tutorial_selected") || match3Cell.Element.CurrentEffect == null) && match3Cell.CanBeDamaged() && match3Cell.IsDestroyable();
        }

        protected bool IsCooldown(Match3Cell cell)
        {
            var actionCell = cell;
            return !actionCell.IsEmpty && actionCell.Element.CanAction(ActionType.Cooldown);
        }

        protected bool CanPrepare(Match3Cell cell)
        {
            var actionCell = cell;
            return !actionCell.IsEmpty && actionCell.Element.CanAction(ActionType.Preparing);
        }

        private bool IsTriggerCooldown(Match3Cell cell)
        {
            var actionCell = cell;
            return actionCell.Trigger != null && actionCell.Trigger.CanAction(ActionType.Cooldown);
        }

        /// <summary>
        /// An empty or null id matches any trigger.
        /// </summary>
        public bool IsTrigger(Match3Cell cell, string id)
        {
            var actionCell = cell;
            if (string.IsNullOrEmpty(id))
            {
                return actionCell.Trigger != null;
            }

            return actionCell.Trigger != null && actionCell.Trigger.Id == id;
        }

        public bool NotEmpty(Match3Cell cell)
        {
            return !cell.IsEmpty && !IsCategoryOf(cell, "empty");
        }

        public bool CanActivated(Match3Cell cell)
        {
            return cell.CanActivate();
        }

        /// <summary>
        /// An element still falling cannot start or join a chain.
        /// </summary>
        public bool CanChain(Match3Cell cell)
        {
            return cell.IsCanCompare() && cell.Element.State != ElementState.Falling;
        }

        public bool CanMove(Match3Cell cell)
        {
            return cell.IsCanMove();
        }

        public bool CanSwitch(Match3Cell cell)
        {
            return cell.IsCanSwitch();
        }

        public bool CanSwap(Match3Cell cell)
        {
            return cell.IsCanSwitch() && cell.Element.CanAction(ActionType.Swap);
        }

        public bool CanBeDamaged(Match3Cell cell)
        {
            return cell.CanBeDamaged();
        }

        /// <summary>
        /// Symmetric: either element's Compare accepting the other is enough, and an empty cell
        /// never matches.
        /// </summary>
        public bool IsCompare(Match3Cell cell1, Match3Cell cell2)
        {
            return !cell1.IsEmpty && !cell2.IsEmpty && (cell1.Element.Compare(cell2.Element) || cell2.Element.Compare(cell1.Element));
        }

        /// <summary>
        /// Step counts of 0 or below are ignored.
        /// </summary>
        public void SetComplexityOnSteps(Assets.game.modelsView.pve_maps.zones.battles.complexity.BattleComplexityView complexity, int stepsCount)
        {
            if (stepsCount > 0)
            {
                _skinnerBox.SetComplexityOnSteps(complexity, stepsCount);
            }
        }

        /// <summary>
        /// Clears new flags, standing states, combine targets and animation targets of all elements
        /// before a turn's cascade.
        /// </summary>
        protected void ResetElementsState()
        {
            UncheckNew();

            foreach (var element in GetElements(GetAllCells()))
            {
                element.State = ElementState.Stands;
                element.CombineElement = null;
                element.AnimationTarget = null;
            }
        }

        /// <summary>
        /// All chain elements take the latest start time among them, e.g. 0.4, 0.9 and 0.6 all
        /// become 0.9.
        /// </summary>
        private void EqualizeStartTime(List<int> chain)
        {
            var maxStartTime = MaxStartTime(chain);
            foreach (var it in chain)
            {
                this[it].Element.StartTime = maxStartTime;
            }
        }

        /// <summary>
        /// 0 for an empty chain or when no start time is above 0.
        /// </summary>
        public float MaxStartTime(List<int> chain)
        {
            var max = 0f;
            foreach (var it in chain)
            {
                if (this[it].Element.StartTime > max)
                {
                    max = this[it].Element.StartTime;
                }
            }

            return max;
        }

        /// <summary>
        /// Zeroes every timing value on cells, elements and triggers and stops elements, run at the
        /// end of each cascade.
        /// </summary>
        public void ResetFieldStates()
        {
            foreach (var cell in GetAllCells())
            {
                cell.CreateTime = 0f;
                cell.PrevCreateTime = 0f;
                cell.StartTime = 0f;
                cell.SendTime = 0f;

                if (!cell.IsEmpty)
                {
                    cell.Element.StartTime = 0f;
                    cell.Element.Speed = StartSpeed;
                    cell.Element.State = ElementState.Stands;
                }

                if (cell.Trigger != null)
                {
                    cell.Trigger.StartTime = 0f;
                }
            }
        }

        public void ResetSpeed()
        {
            foreach (var cell in GetAllCells())
            {
                if (!cell.IsEmpty)
                {
                    cell.Element.Speed = StartSpeed;
                }
            }
        }

        /// <summary>
        /// Tasks whose Check accepts the element.
        /// </summary>
        public List<TaskModel> TasksExist(ElementBase elementBase)
        {
            return Tasks.Where(task => task.Check(elementBase)).ToList();
        }

        public List<TaskModel> TasksExist(string id)
        {
            return Tasks.Where(task => task.ViewId == id).ToList();
        }

        protected void ProcessBoostersStep()
        {
            foreach (var booster in Boosters)
            {
                if (booster == null) continue;

                booster.ProcessStep();
            }
        }

        /// <summary>
        /// Every booster's ProcessAllStep is called, with no early stop, and the result is true if
        /// any of them reported work.
        /// </summary>
        protected bool ProcessBoostersAllSteps()
        {
            var isProceed = false;

            foreach (var booster in Boosters)
            {
                if (booster == null) continue;

                var isProceedBuf = booster.ProcessAllStep();

                if (!isProceed)
                {
                    isProceed = isProceedBuf;
                }
            }

            return isProceed;
        }
        /// <summary>
        /// In a special cycle only boosters with IgnoreSpecialCycle run.
        /// </summary>
        protected void ProcessBoostersIteration(bool specialCycle)
        {
            foreach (var booster in Boosters)
            {
                if (booster == null) continue;

                if (booster.IgnoreSpecialCycle || !specialCycle)
                {
                    booster.ProcessIteration();
                }
            }
        }

        public void AddBooster(BoosterMatch3 booster)
        {
            Boosters.Add(booster);
        }

        /// <summary>
        /// Used boosters are collected first and then removed, so Boosters is not changed while it
        /// is being searched.
        /// </summary>
        public void ClearUsedBoosters()
        {
            var me = Boosters.FindAll(booster => booster.IsUsed);
            foreach (var used in me)
            {
                Boosters.Remove(used);
            }

            me.Clear();
        }
    }
}
