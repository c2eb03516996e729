/*
 * Builds a candidate whose CellFrom is CellTo's slot-4 neighbour, with two further cells reached
 * by following slot 3 from CellTo and then from that first cell. CellFrom is added first. Any -1
 * link leaves a cell out, which later fails the three-cell checks.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class RightTwoLeft : AvailableChain
    {
        public RightTwoLeft(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.RightTwoLeft;
            var cellFromLink = cellTo.ElementsLinks[4];
            var cellLink = cellTo.ElementsLinks[3];

            var cellFrom = cellFromLink == -1 ? null : Map[cellFromLink];
            if (cellFrom != null)
            {
                CellsCombination.Add(cellFrom);
            }
            var cell = cellLink == -1 ? null : Map[cellLink];
            if (cell != null)
            {
                CellsCombination.Add(cell);
                var nextCellLink = cell.ElementsLinks[3];
                var nextCell = nextCellLink == -1 ? null : Map[nextCellLink];
                if (nextCell != null)
                {
                    CellsCombination.Add(nextCell);
                }
            }
            CellFrom = cellFrom;
            // Direction is set to "h" here, whereas several sibling shapes leave it null.
            Direction = "h";
        }
    }
}
