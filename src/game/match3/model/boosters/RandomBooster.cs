/*
 * Adds a configurable booster count to the reset-cooldown booster, while activation is inherited
 * unchanged.
 */
using System;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    internal class RandomBooster : ResetCooldownBooster
    {
        public RandomBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            var addBoosterCount = descrNode.GetInt("add_boosters_count", 1);
            // The configured count defaults to 1 and is capped at 5, so 8 becomes 5 and 3 stays 3.
            AddBoostersCount = Math.Min(addBoosterCount, 5);
        }

        public int AddBoostersCount { get; set; }
    }
}
