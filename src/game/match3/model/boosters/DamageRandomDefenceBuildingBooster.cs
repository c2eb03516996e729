using assets.framework.models.users;
using Assets.framework.helpers;
using Assets.game.match3.model.events.modelParams;
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.boosters.actions;
using assets.framework.core.events;
using Assets.game.match3.model.components;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.Game.Match3.View.Popups.Boosters;
using UnityEngine;
using assets.framework.apprunner;
using assets.framework.helpers;
using assets.framework.models.sounds;
using assets.game.helpers;
using Assets.game.match3.model.elements.behaviours.blocker;
using Assets.Game.Match3.View.Tutorial;
using UniLinq;

namespace Assets.game.match3.model.boosters
{
    /// <summary>
    /// Same as the random building booster, but it only picks buildings that pass
    /// Map.IsDefenceBuilding.
    /// </summary>
    class DamageRandomDefenceBuildingBooster : DamageRandomBuildingBooster
    {
        public DamageRandomDefenceBuildingBooster(Match3Map map, string id, RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
        }

        /// <summary>
        /// The random pick is cached like in the base class, so repeated calls return the same
        /// defence building.
        /// </summary>
        protected override List<Match3Cell> GetCells(int cellId)
        {
            if (CachedCells.Count > 0)
            {
                return CachedCells;
            }

            var cells = Map.GetAllCells(Map.IsDefenceBuilding).ToList();
            if (cells.Count > 0)
            {
                CachedCells.Add(cells[Map.FrameworkRandom.FromRange(cells.Count - 1, 0)]);
            }


            return CachedCells;
        }

        /// <summary>
        /// Available only while at least one defence building exists on the board.
        /// </summary>
        public override bool CheckAvailable()
        {
            var availableBuildings = Map.GetAllCells(Map.IsDefenceBuilding);
            return availableBuildings.Any();
        }
    }
}
