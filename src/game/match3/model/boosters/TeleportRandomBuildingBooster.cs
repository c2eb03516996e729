/*
 * Moves a building to a randomly chosen spot on the board where its whole footprint fits.
 * CheckActivate requires a building that is not a spike trap and has at least one valid spot.
 * GetCells picks a random anchor from GetAvalablePlace and caches it in CachedCells, so later
 * calls reuse the same destination. ActivateBooster reads that choice and relocates the building:
 * it clears the old cells and the new footprint, rebuilds LinkedCells and moves the effect. The
 * highlight methods expose buildings and the picked building's cells.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model.elements.behaviours.building;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    internal class TeleportRandomBuildingBooster : BoosterMatch3
    {
        public TeleportRandomBuildingBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) { }

        protected override void ActivateBooster(List<int> cells) {
            var firstCell = Map[cells[0]];
            var targetCells = GetCells(cells[0]);
            // With no valid spot nothing moves, and the match cycle is not run.
            if (targetCells.Count > 0) {             
                var destinationFirstCell = targetCells.First();
                var building = (firstCell.Element as BuildingElementBase);
                // The effect is read before the old cells are cleared and is reapplied to the new
                // anchor.
                var firstCellEffect = firstCell.Element.CurrentEffect;
                foreach (var linkedCell in building.LinkedCells)
                {
                    Map[linkedCell].ClearElement(building.LinkedCells, false);
                } 
                // Clears the new footprint. i walks columns up to Width and j walks rows up to
                // Height, and KeysMassive is indexed [row, col].
                for (var i = 0; i < building.Width; i++)
                {
                    for (var j = 0; j < building.Height; j++)
                    {
                        var destinationCell = Map[Map.KeysMassive[destinationFirstCell.Row + j, destinationFirstCell.Col + i]];
                        destinationCell.ClearElement(null, true);
                    }
                }
                // LinkedCells is rebuilt to list the new footprint cells in the same column-major
                // order.
                building.LinkedCells.Clear();
                for (var i = 0; i < building.Width; i++)
                {
                    for (var j = 0; j < building.Height; j++)
                    { 
                        building.LinkedCells.Add(Map.KeysMassive[destinationFirstCell.Row + j, destinationFirstCell.Col + i]); 
                    }
                } 
                foreach (var linkedCell in building.LinkedCells) {
                    Map[linkedCell].SetElement(building, false, false);
                } 
                destinationFirstCell.SetElement(building);
                if (firstCellEffect != null) {
                    destinationFirstCell.Element.ClearEffect();
                    destinationFirstCell.Element.SetEffect(firstCellEffect);
                }
                // The anchor reference is updated after every footprint cell holds the building.
                building.Cell = destinationFirstCell;
                Map.GameMatch3NoStep();
            }
        }

        public override List<int> GetTargetCells()
        {
            var src = Map.GetAllCells(Map.IsAnyBuilding).ToList();
            int index = -1;
            float minDistance = 9999;
            var center = new UnityEngine.Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f);
            foreach (var cell in src)
            {
                var pos = new UnityEngine.Vector2(cell.Col, cell.Row);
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

        private List<Match3Cell> GetAvalablePlace(BuildingElementBase building) {
            var result = new List<Match3Cell>();
            // Tries every map cell as a top-left anchor. The footprint must stay within
            // Match3Map.Width and Height. No cell in it may hold a building or an element that
            // cannot be destroyed. Because the building's current cells count as a building, a
            // spot overlapping its present position is never chosen. A 2x2 on an 8-wide board
            // cannot anchor at column 7.
            foreach (var pair in Map) {
                var firstCell = pair.Value as Match3Cell;
                var find = true;
                for (var i = 0; i < building.Width; i++) {
                    for (var j = 0; j < building.Height; j++)
                    {
                        if (firstCell.Col + i < Match3Map.Width && firstCell.Row + j < Match3Map.Height) {
                            var destinationCell = Map[Map.KeysMassive[firstCell.Row + j, firstCell.Col + i]];
                            if (Map.IsAnyBuilding(destinationCell)
                                || (!destinationCell.IsEmpty && !destinationCell.Element.CanAction(ActionType.Destroy))) {
                                find = false;
                                // The break leaves only the inner loop; find is already false, so
                                // the candidate is rejected anyway.
                                break;
                            }
                        }
                        else {
                            find = false;
                            break;
                        }
                    }
                }
                if (find) {
                    result.Add(firstCell);
                }
            }
            return result;
        }

        protected override List<Match3Cell> GetCells(int cellId) {
            // A cached choice is returned regardless of cellId, which keeps the highlighted and
            // the executed destination the same.
            if (CachedCells.Count > 0) {
                return CachedCells;
            }

            if (Map.IsAnyBuilding(Map[cellId])) {
                var source = Map[cellId].Element as BuildingElementBase;
                var avalableCells = GetAvalablePlace(source);
                if (avalableCells.Count > 0) {
                    // Picks a random index into the valid spots with FrameworkRandom.FromRange and
                    // stores that single cell.
                    var number = Map.FrameworkRandom.FromRange(avalableCells.Count);
                    CachedCells = new List<Match3Cell> { avalableCells[number] };
                    // The first call returns a copy of the cached list; later calls return
                    // CachedCells itself.
                    return CachedCells.ToList();
                }
            }

            return new List<Match3Cell>();
        }

        public override List<Match3Cell> GetTargetCellsForHilight(List<int> cells = null)
        {
            return Map.GetAllCells(cell => Map.IsAnyBuilding(cell) && !Map.IsTypeOf(cell, "spike_trap")).ToList();
        }

        public override List<Match3Cell> GetCellsForHilight(int cellId)
        {
            var res = new List<Match3Cell>();
            // A missing id (-1) or an empty cell highlights nothing.
            if (cellId == -1 || Map[cellId].IsEmpty)
            {
                return res;
            }
            
            // Otherwise every cell of the element's footprint is highlighted.
            var linkedCells = Map[cellId].Element.LinkedCells;
            foreach (var linkedCell in linkedCells)
            {
                res.Add(Map[linkedCell]); 
            }
            return res;
        }

        public override int GetArrowTargetCell(int cellId)
        {
            var cell = Map[cellId];

            // For a multi-cell element the arrow points at its anchor cell.
            if (cell.Element != null && cell.Element.Cell != null) {
                return cell.Element.Cell.Id; 
            }
            return base.GetArrowTargetCell(cellId);
        }

        public override bool CheckActivate(List<int> cells)
        {
            // Without a selection the booster cannot activate.
            if (cells.Count == 0) {
                return false;
            }
            var cell = Map[cells[0]];

            // Spike traps and non-building cells are rejected before searching for spots.
            if (cell.IsEmpty || !Map.IsAnyBuilding(cell) || Map.IsTypeOf(cell, "spike_trap"))
            {
                return false;
            }

            var avalableCells = GetAvalablePlace(cell.Element as BuildingElementBase);
            return avalableCells.Count > 0;
        }
    }
}
