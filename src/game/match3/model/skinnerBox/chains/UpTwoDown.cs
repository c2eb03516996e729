/*
 * Builds a candidate whose CellFrom is CellTo's slot-1 neighbour, with a run of two cells that
 * follows slot 6 outward from CellTo. The combination lists CellFrom, then the first and second
 * slot-6 cells. A -1 link omits its cell and stops the run, so the combination falls short of
 * three.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class UpTwoDown : AvailableChain
    {
        public UpTwoDown(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.UpTwoDown;
            var cellFromLink = cellTo.ElementsLinks[1];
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
            // Direction is not assigned here, so it stays null.
            CellFrom = cellFrom;
        }
    }
}
