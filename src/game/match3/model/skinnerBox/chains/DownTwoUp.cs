/*
 * Builds a candidate that uses CellTo's slot-6 neighbour as CellFrom, plus the two cells reached
 * from CellTo by following slot 1 twice. The combination lists CellFrom, then the first and second
 * slot-1 cells. A -1 link omits that cell and stops the run, leaving fewer than three cells.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class DownTwoUp : AvailableChain
    {
        public DownTwoUp(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.DownTwoUp;
            var cellFromLink = cellTo.ElementsLinks[6];
            var cellLink = cellTo.ElementsLinks[1];

            var cellFrom = cellFromLink == -1 ? null : Map[cellFromLink];
            if (cellFrom != null)
            {
                CellsCombination.Add(cellFrom);
            }
            var cell = cellLink == -1 ? null : Map[cellLink];
            if (cell != null)
            {
                CellsCombination.Add(cell);
                var nextCellLink = cell.ElementsLinks[1];
                var nextCell = nextCellLink == -1 ? null : Map[nextCellLink];
                if (nextCell != null)
                {
                    CellsCombination.Add(nextCell);
                }
            }

            // Direction is not assigned here, so it keeps its default null.
            CellFrom = cellFrom;
        }
    }
}
