/*
 * Builds a candidate from CellTo's direct neighbours at slots 1, 6 and 4, added in that order. The
 * slot-4 cell is CellFrom, so the chain becomes the slot-1 and slot-6 cells plus CellTo. A missing
 * neighbour, stored as -1, drops that cell and the three-cell checks then fail.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class MidleVRight : AvailableChain
    {
        public MidleVRight(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.MidleVRight;
            var cellLink = cellTo.ElementsLinks[1];
            var cellLinkNext = cellTo.ElementsLinks[6];
            var cellLinkPrev = cellTo.ElementsLinks[4];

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
            CellFrom = cellPrev;
            // Direction is "h" here. In the subclasses that never assign it, it stays null.
            Direction = "h";
        }
    }
}
