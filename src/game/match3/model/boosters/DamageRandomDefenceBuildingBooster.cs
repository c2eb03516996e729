/*
 * Narrows the random-building booster so that the random pick, and the availability check,
 * consider only defence buildings. Damage, activation, highlighting and the CheckActivate rule
 * come from the parent, so activation is allowed only while a defence building exists.
 */
using assets.framework.models.users;
using Assets.game.match3.model.events.modelParams;
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.core.events;
using Assets.game.match3.model.elements.behaviours.building;
using UnityEngine;
using UniLinq;

namespace Assets.game.match3.model.boosters
{
    class DamageRandomDefenceBuildingBooster : DamageRandomBuildingBooster
    {
        public DamageRandomDefenceBuildingBooster(Match3Map map, string id, RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            if (CachedCells.Count > 0)
            {
                return CachedCells;
            }

            // Only defence buildings are candidates. The first pick is stored in CachedCells and
            // returned by every later call while the cache holds it.
            var cells = Map.GetAllCells(Map.IsDefenceBuilding).ToList();
            if (cells.Count > 0)
            {
                CachedCells.Add(cells[Map.FrameworkRandom.FromRange(cells.Count - 1, 0)]);
            }


            return CachedCells;
        }

        public override bool CheckAvailable()
        {
            var availableBuildings = Map.GetAllCells(Map.IsDefenceBuilding);
            return availableBuildings.Any();
        }
    }
}
