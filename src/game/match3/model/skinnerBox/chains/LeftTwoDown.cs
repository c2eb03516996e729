/*
 * Builds a candidate whose CellFrom is CellTo's slot-3 neighbour, with a run of two cells that
 * starts at CellTo's slot-6 neighbour and continues along slot 6. CellsCombination holds CellFrom,
 * then both run cells in order. Any link equal to -1 drops its cell, so the checks see a short
 * combination.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class LeftTwoDown : AvailableChain
    {
        public LeftTwoDown(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.LeftTwoDown;
            var cellFromLink = cellTo.ElementsLinks[3];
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
            // Direction is left unset here and stays null.
            CellFrom = cellFrom;
        }
    }
}
