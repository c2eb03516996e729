/*
 * Builds a candidate whose CellFrom is CellTo's slot-3 neighbour, with a run of two cells that
 * follows slot 4 outward from CellTo. CellFrom is added first, then the two slot-4 cells. A
 * missing link, stored as -1, skips that cell, and a missing first run cell also prevents the
 * second lookup.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class LeftTwoRight : AvailableChain
    {
        public LeftTwoRight(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.LeftTwoRight;
            var cellFromLink = cellTo.ElementsLinks[3];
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
            // Direction is set to "h" here, while some other subclasses leave it null.
            Direction = "h";
        }
    }
}
