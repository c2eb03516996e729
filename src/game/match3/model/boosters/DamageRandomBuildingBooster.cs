/*
 * Picks one random cell holding a building, damages it, and then resolves the board without
 * spending a move. GetCells makes the choice once and keeps it in CachedCells. CheckActivate,
 * highlighting and ActivateBooster therefore all see the same building. The tapped cell id plays
 * no part in targeting.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UniLinq;

namespace Assets.game.match3.model.boosters
{
    /// <summary>
    /// Damages random building on the field
    /// </summary>
    class DamageRandomBuildingBooster : DamageBooster
    {
        public DamageRandomBuildingBooster(Match3Map map, string id,
            RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
        }

        protected override void ActivateBooster(List<int> cells)
        {
            // The cell id passed in is not used here. GetCells returns the cached random building,
            // or an empty list when the field has none; in that case only the final board step
            // runs.
            var targetCells = GetCells(cells[0]);
            foreach (var cell in targetCells)
            {
                BuildingElementBase.DamageBuilding(Map, cell.Id, Damage, cell.StartTime);
                if (cell.Element != null)
                {
                    // Buildings, and elements for which CanActivate is false, go through
                    // ActivateElement. Any other element is removed with ClearElement.
                    if (cell.Element is BuildingElementBase || !cell.CanActivate())
                    {
                        cell.ActivateElement();
                    }
                    else
                    {
                        cell.ClearElement();
                    }
                }
            }

            Map.GameMatch3NoStep();
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            if (CachedCells.Count > 0)
            {
                return CachedCells;
            }
            var cells = Map.GetAllCells(Map.IsBuilding).ToList();
            if (cells.Count > 0)
            {
                // The index comes from the framework random over the candidate list. Only the
                // first call that finds buildings fills the cache, and later calls return that
                // same cell.
                CachedCells.Add(cells[Map.FrameworkRandom.FromRange(cells.Count - 1, 0)]);
            }

            return CachedCells;
        }

        public override bool CheckAvailable()
        {
            return Map.GetAllCells(Map.IsBuilding).Any();
        }

        public override bool CheckActivate(List<int> cells)
        {
            return CheckAvailable();
        }

        public override List<Match3Cell> GetCellsForHilight(int cellId)
        {
            return AllCellsForHilight();
        }
    }
}
