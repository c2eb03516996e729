/*
 * Builds a candidate where all three cells are direct neighbours of CellTo. They are added in the
 * order slot 4, slot 3, slot 6. The slot-6 cell becomes CellFrom, so InitChain swaps it for CellTo
 * and leaves the slot-4 and slot-3 cells around CellTo. Missing links of -1 leave cells out.
 */
namespace Assets.game.match3.model.skinnerBox.chains
{
    public class MidleHDown : AvailableChain
    {
        public MidleHDown(Match3Map map, Match3Cell match3Cell) : base(map, match3Cell)
        {
        }

        protected override void InitCombination()
        {
            base.InitCombination();
            var cellTo = CellTo;
            Type = AvailableChainType.MidleHDown;
            var cellLink = cellTo.ElementsLinks[4];
            var cellLinkNext = cellTo.ElementsLinks[3];
            var cellLinkPrev = cellTo.ElementsLinks[6];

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
            // When the slot-6 link is missing, CellFrom is null and CheckCombination fails at its
            // first test.
            CellFrom = cellPrev;
        }
    }
}
