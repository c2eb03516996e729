/*
 * Represents one candidate swap on the match-3 map around a target cell and tests whether it is
 * playable. The base constructor stores the map and CellTo, then calls Init. Init lets a subclass
 * fill CellsCombination and CellFrom through InitCombination, then derives CellsChain from them.
 * CheckCombination judges the cells as they stand before the swap. CheckChain judges the three
 * cells that would line up after it, and also applies a timing window against maxTime.
 */
using System.Collections.Generic;

namespace Assets.game.match3.model.skinnerBox.chains
{
    public abstract class AvailableChain
    {
        /// <summary>
        /// Filled only by subclass InitCombination overrides, in the order they look neighbours up.
        /// It is never cleared, so each extra call to Init appends the same cells again.
        /// </summary>
        public List<Match3Cell> CellsCombination = new List<Match3Cell>();

        public AvailableChainType Type;
        public string Direction;
        public Match3Cell CellFrom;
        public Match3Cell CellTo;
        public string Color;

        public string ColorChain;

        public List<Match3Cell> CellsChain;

        protected Match3Map Map;

        /// <summary>
        /// CellTo must be assigned before Init because every InitCombination override reads it. The
        /// virtual call runs the subclass override before the subclass constructor body.
        /// </summary>
        protected AvailableChain(Match3Map map, Match3Cell cell)
        {
            Map = map;
            CellTo = cell;
            Init();
        }

        public void Init()
        {
            InitCombination();
            InitChain();
        }

        protected virtual void InitCombination()
        {
        }

        protected virtual void InitChain()
        {
            // CellsChain is the combination with CellFrom taken out and CellTo put in, which gives
            // the cells that sit together after the move. It has three cells only when all three
            // neighbours were found.
            CellsChain = new List<Match3Cell>(CellsCombination);
            if (CellFrom != null)
            {
                CellsChain.Remove(CellFrom);
            }
            if (CellTo != null)
            {
                CellsChain.Add(CellTo);
            }
        }

        public virtual bool CheckCombination()
        {
            if (!Map.CanMove(CellTo) || !Map.CanSwitch(CellTo) ||
                CellFrom == null || !Map.CanMove(CellFrom) || !Map.CanSwitch(CellFrom))
            {
                return false;
            }

            if (CellsCombination.Count < 3)
            {
                return false;
            }

            Color = string.Empty;

            foreach (var cell in CellsCombination)
            {
                if (!Map.CanChain(cell))
                {
                    return false;
                }

                if (cell.Element.IsNew && !cell.IsModified)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(Color) || Color == cell.Element.FriendId)
                {
                    Color = cell.Element.FriendId;
                }
                else
                {
                    return false;
                }
            }

            if (!CellTo.Element.IsNew || CellTo.IsModified)
            {
                var colorTo = CellTo.Element.FriendId;
                if (colorTo == Color && !string.IsNullOrEmpty(Color))
                {
                    return false;
                }
            }

            // Counts established cells, meaning cells that are not new or are modified, and
            // rejects the candidate when all three are established. For example, red, red and a
            // new unmodified cell without red blocked, with CellTo blue, gives a count of 2 and
            // true. If every cell is new and unmodified, Color stays empty and the method returns
            // true once the movement checks pass.
            var count = 0;
            foreach (var cell in CellsCombination)
            {
                if (!cell.Element.IsNew || cell.IsModified)
                {
                    ++count;
                }

                if (cell.Element.IsNew && !cell.IsModified && !string.IsNullOrEmpty(Color))
                {
                    if (cell.Element.BlockedColor.Contains(Color))
                    {
                        return false;
                    }
                }
            }

            if (count == 3)
            {
                return false;
            }

            return true;
        }

        public virtual bool CheckChain(float maxTime)
        {
            if (CellsChain.Count != 3)
            {
                return false;
            }

            foreach (var cell in CellsChain)
            {
                if (!Map.CanChain(cell))
                {
                    return false;
                }

                if (cell.Element.IsNew && !cell.IsModified)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(ColorChain) || ColorChain == cell.Element.FriendId)
                {
                    ColorChain = cell.Element.FriendId;
                }
                else
                {
                    return false;
                }
            }

            var count = 0;
            var countNew = 0;
            // deltaTime ends as the smallest value of maxTime minus StartTime over the three
            // cells. For example, maxTime 5 with start times 4, 4.9 and 3 gives 0.1, which passes
            // the 0.2 limit below. At least one cell must have started no more than 0.2 before
            // maxTime.
            var deltaTime = float.MaxValue;

            foreach (var cell in CellsChain)
            {
                if (!cell.Element.IsNew || cell.IsModified)
                {
                    ++count;
                }

                if (cell.Element.IsNew)
                {
                    ++countNew;
                }

                if (cell.Element.Id == "shifting")
                {
                    return false;
                }

                if (cell.Element.IsNew && !cell.IsModified && !string.IsNullOrEmpty(ColorChain))
                {
                    if (cell.Element.BlockedColor.Contains(ColorChain))
                    {
                        return false;
                    }
                }

                var deltaTimeTmp = maxTime - cell.Element.StartTime;
                if (deltaTimeTmp < deltaTime)
                {
                    deltaTime = deltaTimeTmp;
                }
            }

            if (deltaTime > 0.2f)
            {
                return false;
            }

            // countNew counts new cells even when they are modified, so three new cells fail here
            // just as three established cells do.
            if (count == 3 || countNew == 3)
            {
                return false;
            }

            return true;
        }
    }
}
