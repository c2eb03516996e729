/*
 * Removes the configured effect from one randomly chosen cell that carries it. The choice is
 * cached, so checks, highlighting and removal all use the same cell.
 */
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UniLinq;

namespace Assets.game.match3.model.boosters
{
    class DestroyRandomEffectBooster : DestroyEffectBooster
    {
        public DestroyRandomEffectBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            if (CachedCells.Count > 0)
            {
                return CachedCells;
            }
            var cells = Map.GetAllCells(cell => Map.IsHasEffect(cell, EffectType)).ToList();
            if (cells.Count > 0)
            {
                // The random pick is made only on the first call that finds candidates; later
                // calls return the cached cell.
                CachedCells.Add(cells[Map.FrameworkRandom.FromRange(cells.Count, 0)]);
            }

            return CachedCells;
        }

        public override List<Match3Cell> GetCellsForHilight(int cellId)
        {
            // Highlighting shows the whole-field set rather than only the cached cell.
            return AllCellsForHilight();
        }
    }
}
