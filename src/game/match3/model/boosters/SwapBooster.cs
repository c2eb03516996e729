/*
 * Swaps the elements of two chosen cells outside the normal move rules. The suggested target is
 * the switchable cell nearest the board centre, and the booster is available while any switchable
 * cell exists. CheckActivate asks only for two distinct cell ids. Whether the swap happens is
 * decided later by the map's CanSwap checks in Swap. Swap records both ids on the map before those
 * checks. It exchanges elements only if both cells allow it, and then always runs the no-step
 * match cycle.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    internal class SwapBooster : BoosterMatch3 
    {
        private Match3Cell _firstCell = null;
		
        public SwapBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) {}

        public override List<int> GetTargetCells()
        {
            // Nearest-to-centre search over switchable cells. Distance is measured over (column,
            // row), and the first cell in a tie wins.
            var src = Map.GetAllCells(Map.CanSwitch).ToList();
            int index = -1;
            float minDistance = 9999;
            var center = new Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f);
            foreach (var cell in src)
            {
                var pos = new Vector2(cell.Col, cell.Row);
                var dist = (center - pos).magnitude;
                if (dist < minDistance) {
                    minDistance = dist;
                    index = cell.Id;
                }
            }
            if (index != -1) {
                return new List<int> { index };
            }
            return new List<int>();
        }

        protected override void ActivateBooster(List<int> cells)
        {
            var cell1 = Map[cells[0]];
            // The second selected cell is passed as Swap's first argument, so Map.Cell1 receives
            // the second pick and Map.Cell2 the first.
            _firstCell = Map[cells[1]];
            
            Swap(_firstCell, cell1);
        }

        public void Swap(Match3Cell cell1, Match3Cell cell2) {

            // The ids are stored on the map even when the swap is refused below.
            Map.Cell1 = cell1.Id;
            Map.Cell2 = cell2.Id;

            if (Map.CanSwap(cell1) && Map.CanSwap(cell2) && cell1 != cell2)
            {
                // A temporary holds cell1's element so the two elements can trade places.
                var tm = cell1.Element;
                cell1.SetElement(cell2.Element);
                cell2.SetElement(tm);
            }

            // The match cycle runs whether or not the elements were exchanged.
            Map.GameMatch3NoStep();
        }

        public override bool CheckAvailable()
        {
            return Map.GetAllCells(Map.CanSwitch).Any();
        }

        public override bool CheckActivate(List<int> cells)
        {
            return cells.Count == 2 && cells[0] != cells[1];
        }
    }
}
