/*
 * Shifts a multi-cell building one cell toward an adjacent destination cell. The destination must
 * line up with a complete free edge strip of the building. GetCrossPlace finds, for one direction,
 * the neighbouring cells beyond the building's edge. GetAvalablePlace joins the four directions,
 * and CheckActivate and the highlight use that set. ActivateBooster works out the direction from
 * the chosen cell and moves the building's anchor one cell that way. It then clears and rebuilds
 * the building's footprint and moves its effect across. The no-step match cycle runs afterwards
 * even if no direction matched.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    internal class ShiftBuildingBooster : BoosterMatch3
    {
        public ShiftBuildingBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) { }

        protected override void ActivateBooster(List<int> cells)
        { 
            var sourceCell = Map[cells[0]];
            var targetCell = Map[cells[1]];
            var building = sourceCell.Element;
            // Finds the direction in which some cell of the building links to the chosen target;
            // this stays null if none does.
            LinkDirection? testLink = null;
            foreach (var sourceLinkedCell in building.LinkedCells)
            {
                testLink = Map[sourceLinkedCell].CheckCrossLink(targetCell);
                if (testLink != null) {
                    break; 
                }
            }
            if (testLink != null) {
                // The new anchor is the old anchor's neighbour in that direction, so the building
                // moves exactly one cell.
                var desinationFirstCellId = building.Cell.ElementsLinks[(int)testLink];
                var desinationFirstCell = Map[desinationFirstCellId];
                // The anchor's effect is read before any cell is cleared and is put back on the
                // new anchor at the end.
                var firstCellEffect = building.CurrentEffect;
                foreach (var linkedCell in building.LinkedCells)
                {
                    Map[linkedCell].ClearElement(building.LinkedCells, false);
                } 
                // Clears every cell of the new footprint. Building.Width walks columns (i) and
                // Height walks rows (j), and KeysMassive is indexed [row, col]. A 2x2 building
                // anchored at row 3, col 4 moving right clears rows 3-4, cols 5-6.
                for (var i = 0; i < building.Width; i++)
                {
                    for (var j = 0; j < building.Height; j++)
                    {
                        var destinationCell = Map[Map.KeysMassive[desinationFirstCell.Row + j, desinationFirstCell.Col + i]];
                        destinationCell.ClearElement(null, true);
                    }
                }
                // The building's LinkedCells list is rebuilt from scratch for the new footprint,
                // in the same column-major order used for clearing.
                building.LinkedCells.Clear();
                for (var i = 0; i < building.Width; i++)
                {
                    for (var j = 0; j < building.Height; j++)
                    { 
                        building.LinkedCells.Add(Map.KeysMassive[desinationFirstCell.Row + j, desinationFirstCell.Col + i]); 
                    }
                }
                foreach (var linkedCell in building.LinkedCells) {
                    Map[linkedCell].SetElement(building, false, false);
                }
                // The anchor gets a SetElement call with its default arguments after the other
                // cells.
                desinationFirstCell.SetElement(building);
                if (firstCellEffect != null) {
                    desinationFirstCell.Element.ClearEffect();
                    desinationFirstCell.Element.SetEffect(firstCellEffect);
                }
                // Updates the building's anchor reference last, once every cell points at it.
                building.Cell = desinationFirstCell;
            }
            Map.GameMatch3NoStep();
        }

        /// <summary>
        /// Joins the valid shift cells for all four directions. A direction adds cells only when
        /// its whole edge strip is free.
        /// </summary>
        private List<Match3Cell> GetAvalablePlace(ElementBase element) {
            var result = new List<Match3Cell>();

            var firstRes = GetCrossPlace(element, LinkDirection.Up);
            if (firstRes != null) { 
                result.AddRange(firstRes);
            }
            firstRes = GetCrossPlace(element, LinkDirection.Down);
            if (firstRes != null) { 
                result.AddRange(firstRes);
            }
            firstRes = GetCrossPlace(element, LinkDirection.Left);
            if (firstRes != null) { 
                result.AddRange(firstRes);
            }
            firstRes = GetCrossPlace(element, LinkDirection.Right);
            if (firstRes != null) { 
                result.AddRange(firstRes);
            }
            return result;
        }
      
        private List<Match3Cell> GetCrossPlace(ElementBase element, LinkDirection direction) {
            var result = new List<Match3Cell>();
            foreach (var buildingElementsLink in element.LinkedCells) {
                var linkCell = Map[buildingElementsLink];
                // Looks at the neighbour of each building cell in the given direction; -1 means no
                // neighbour exists.
                var cell = linkCell.ElementsLinks[(int)direction];
                if (cell != -1) {
                    if (Map.CanBeATarget(Map[cell]) || Map[cell].IsEmpty) {
                        // Cells inside the building and repeats are skipped, so for a 2x2 moving
                        // up only the two cells above the top row remain.
                        if (!element.LinkedCells.Contains(cell) && !result.Contains(Map[cell])) {
                            result.Add(Map[cell]);
                        }
                    }
                }
            }

            int neededConnectCount;
            if (direction == LinkDirection.Up || direction == LinkDirection.Down) {
                neededConnectCount = element.Width;
            } else if (direction == LinkDirection.Left || direction == LinkDirection.Right) {
                neededConnectCount = element.Height;
            } else {
                return null;
            }

            // The strip must be exactly as long as the building's edge: Width for up and down,
            // Height for left and right. If one cell is off-board or blocked, the count falls
            // short and the direction is rejected.
            return result.Count == neededConnectCount ? result : null;
        }

        public override List<int> GetTargetCells()
        {
            // Suggests the building nearest the board centre, keeping the first cell in a tie, or
            // nothing when the board has no building.
            var src = Map.GetAllCells(Map.IsAnyBuilding).ToList();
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

        public override bool CheckActivate(List<int> cells)
        {
            // Needs exactly two cells. The first must be a building that is not a spike trap. The
            // second must be targetable or empty and lie in one of the building's free edge
            // strips.
            return cells.Count == 2 && Map.IsAnyBuilding(Map[cells[0]]) && (Map.CanBeATarget(Map[cells[1]]) || Map[cells[1]].IsEmpty) && !Map.IsSpikeTrap(Map[cells[0]])
                && GetAvalablePlace(Map[cells[0]].Element).Contains(Map[cells[1]]);
        }

        public override bool CheckAvailable()
        {
            return Map.GetAllCells(Map.IsAnyBuilding).Any();
        }

        public override List<Match3Cell> GetTargetCellsForHilight(List<int> cells = null)
        {
            // Before any pick, every building except spike traps is highlighted; once a building
            // is picked, only its legal shift cells are.
            if (cells == null || cells.Count < 1) {
                return Map.GetAllCells(cell =>
                    Map.IsAnyBuilding(cell) && !Map.IsTypeOf(cell, "spike_trap")).ToList();
            }
            
            return GetAvalablePlace(Map[cells[0]].Element);
        }
    }
}
