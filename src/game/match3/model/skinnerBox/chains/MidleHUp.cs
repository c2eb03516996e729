/*
 * Builds a candidate from three direct neighbours of CellTo, added in the order slot 4, slot 3,
 * slot 1. The slot-1 cell is CellFrom, so the resulting chain is the slot-4 and slot-3 cells plus
 * CellTo itself. A -1 link drops its cell, and the checks that need three cells then fail.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class MidleHUp : AvailableChain
    {
        public MidleHUp(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.MidleHUp;
            var cellLink = cellTo.ElementsLinks[4];
            var cellLinkNext = cellTo.ElementsLinks[3];
            var cellLinkPrev = cellTo.ElementsLinks[1];

            var cell = cellLink == -1 ? null : Map[cellLink];
            if (cell != null)
            {
                CellsCombination.Add(cell);
            }
            var cellNext = cellLinkNext == -1 ? null : Map[cellLinkNext];
            if (cellNext != null)
            {
                CellsCombination.Add(cellNext);
            }
            var cellPrev = cellLinkPrev == -1 ? null : Map[cellLinkPrev];
            if (cellPrev != null)
            {
                CellsCombination.Add(cellPrev);
            }
            // A null CellFrom, which happens when there is no slot-1 neighbour, makes
            // CheckCombination return false immediately.
            CellFrom = cellPrev;
        }
    }
}
