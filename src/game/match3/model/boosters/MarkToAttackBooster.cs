/*
 * Lets the player mark one building as the target for chain attacks for a limited number of steps.
 * ActivateBooster stores the chosen building in Map.ChainsTargetBuilding and then hands off to the
 * cooldown base, which registers the booster with the map and counts its steps. While the booster
 * is active, each step or iteration calls SetState(true). That call does nothing while the map
 * still holds a target. Once the map's target is null, it reports the booster as destroyed and
 * flags it used. The final SetState(false) clears the target and reports destruction again.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    internal class MarkToAttackBooster : StateOnCooldownBooster
    {
        public MarkToAttackBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) {}

        protected override void ActivateBooster(List<int> cells)
        {
            var cell = Map[cells[0]];

            // Only a non-empty building cell replaces the target; any other cell leaves
            // ChainsTargetBuilding as it was, though the base activation still runs.
            if (Map.NotEmpty(cell) && Map.IsAnyBuilding(cell)) {
                Map.ChainsTargetBuilding = cell.Element as BuildingElementBase;
            }

            base.ActivateBooster(cells);
        }

        protected override void SetState(bool state)
        {
            if (state) {
                // The booster stays alive while the map still holds a target building; the map's
                // target becoming null is what ends it early.
                if (Map.ChainsTargetBuilding != null) {
                    return;
                }

                Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterDestroy, true, -1), null);
                // Setting IsUsed makes the base ProcessStep and ProcessIteration ignore the
                // booster afterwards.
                IsUsed = true;
            }
            else
            {
                // Lifetime ran out, so the mark is removed from the map before the destroy event
                // is raised.
                Map.ChainsTargetBuilding = null;
                Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterDestroy, true, -1), null);
            }
        }

        public override bool CheckActivate(List<int> cells)
        {
            // Only the first selected cell is checked, and it must hold a building of any kind.
            var cell = Map[cells[0]];
            return Map.IsAnyBuilding(cell);
        }

        /// <summary>
        /// Picks the building cell closest to the board centre, measured in (column, row) units. On
        /// an 8x8 board the centre is (4,4), so a cell at column 3, row 4 scores 1. Because the
        /// comparison is strict, the first cell in a tie wins. No buildings gives an empty list.
        /// </summary>
        public override List<int> GetTargetCells() {           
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

        public override int GetArrowTargetCell(int cellId)
        {
            var cell = Map[cellId];

            // For a multi-cell element the arrow points at the element's own anchor cell rather
            // than at the tapped cell.
            if (cell.Element != null && cell.Element.Cell != null) {
                return cell.Element.Cell.Id; 
            }
            return base.GetArrowTargetCell(cellId);
        }

        public override List<Match3Cell> GetTargetCellsForHilight(List<int> cells = null)
        {
            return Map.GetAllCells(Map.IsAnyBuilding).ToList();
        }

        public override List<Match3Cell> GetCellsForHilight(int cellId)
        {
            var res = new List<Match3Cell>();
            // Expands the tapped cell to every cell the element occupies; the cell is expected to
            // hold an element.
            var linkedCells = Map[cellId].Element.LinkedCells;
            foreach (var linkedCell in linkedCells)
            {
                res.Add(Map[linkedCell]); 
            }
            return res;
        }
    }
}
