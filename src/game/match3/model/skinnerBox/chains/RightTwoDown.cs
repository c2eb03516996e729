/*
 * Builds a candidate whose CellFrom is CellTo's slot-4 neighbour, with a run of two cells that
 * starts at CellTo's slot-6 link and then follows the next cell's slot-6 link. The combination
 * lists CellFrom, then the run. A -1 link skips its cell, and the second run cell is looked up
 * only when the first exists.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class RightTwoDown : AvailableChain
    {
        public RightTwoDown(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.RightTwoDown;
            var cellFromLink = cellTo.ElementsLinks[4];
            var cellLink = cellTo.ElementsLinks[6];

            var cellFrom = cellFromLink == -1 ? null : Map[cellFromLink];
            if (cellFrom != null)
            {
                CellsCombination.Add(cellFrom);
            }
            var cell = cellLink == -1 ? null : Map[cellLink];
            if (cell != null)
            {
                CellsCombination.Add(cell);
                var nextCellLink = cell.ElementsLinks[6];
                var nextCell = nextCellLink == -1 ? null : Map[nextCellLink];
                if (nextCell != null)
                {
                    CellsCombination.Add(nextCell);
                }
            }
            // No Direction is assigned here, so it stays null.
            CellFrom = cellFrom;
        }
    }
}
