/*
 * Builds a candidate whose moving cell, CellFrom, is CellTo's neighbour at link slot 6. It pairs
 * that cell with a run of two cells that leave CellTo through slot 3. CellsCombination lists
 * CellFrom first, then the slot-3 neighbour and that neighbour's own slot-3 neighbour. A link of
 * -1 means no cell, and that cell is simply skipped.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class DownTwoLeft : AvailableChain
    {
        public DownTwoLeft(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.DownTwoLeft;
            var cellFromLink = cellTo.ElementsLinks[6];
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
                // The second cell of the run is looked up only when the first exists, so a gap
                // ends the run early.
                var nextCellLink = cell.ElementsLinks[3];
                var nextCell = nextCellLink == -1 ? null : Map[nextCellLink];
                if (nextCell != null)
                {
                    CellsCombination.Add(nextCell);
                }
            }
            CellFrom = cellFrom;
            Direction = "h";
        }
    }
}
