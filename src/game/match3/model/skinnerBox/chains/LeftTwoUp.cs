/*
 * Builds a candidate that takes CellTo's slot-3 neighbour as CellFrom and collects two more cells
 * by following slot 1 from CellTo and then from that cell. Cells are added in that order. A -1
 * link yields no cell, so the combination can end up shorter than three.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class LeftTwoUp : AvailableChain
    {
        public LeftTwoUp(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.LeftTwoUp;
            var cellFromLink = cellTo.ElementsLinks[3];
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
            // Direction is not assigned here, so it remains null.
            CellFrom = cellFrom;
        }
    }
}
