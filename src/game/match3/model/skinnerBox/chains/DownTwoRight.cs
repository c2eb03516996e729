/*
 * Builds a candidate with CellFrom taken from CellTo's slot-6 link and a run of two cells that
 * leave CellTo through slot 4. Each cell in the run follows the previous cell's slot-4 link.
 * CellFrom is added to CellsCombination first. Any -1 link leaves that cell out, which later fails
 * the three-cell checks.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class DownTwoRight : AvailableChain
    {
        public DownTwoRight(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.DownTwoRight;
            var cellFromLink = cellTo.ElementsLinks[6];
            var cellLink = cellTo.ElementsLinks[4];

            var cellFrom = cellFromLink == -1 ? null : Map[cellFromLink];
            if (cellFrom != null)
            {
                CellsCombination.Add(cellFrom);
            }
            var cell = cellLink == -1 ? null : Map[cellLink];
            if (cell != null)
            {
                CellsCombination.Add(cell);
                var nextCellLink = cell.ElementsLinks[4];
                var nextCell = nextCellLink == -1 ? null : Map[nextCellLink];
                if (nextCell != null)
                {
                    CellsCombination.Add(nextCell);
                }
            }
            CellFrom = cellFrom;
            // Only some subclasses write Direction. Here it is set to "h", while in others it
            // stays null.
            Direction = "h";
        }
    }
}
