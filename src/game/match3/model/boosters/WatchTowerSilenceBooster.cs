/*
 * A silence booster variant whose target is not the chosen cell. It picks one "watch_tower" cell
 * at random from all watch towers on the map. The cellId argument is ignored, and an empty list is
 * returned when the map has none.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters {
using System.Linq;

class WatchTowerSilenceBooster : BuildingSilenceBooster{
    public WatchTowerSilenceBooster(Match3Map map, string id, RawNode descrNode, IUser user) : base(map, id, descrNode, user) {
    }

    protected override List<Match3Cell> GetCells(int cellId) {
        List<Match3Cell> resultList = new List<Match3Cell>();
        List<Match3Cell> targets = Map.GetAllCells(cell => Map.IsTypeOf(cell, "watch_tower")).ToList();
        if (targets.Count > 0) {
            // The index is drawn from the map's FrameworkRandom, so picks follow the map's random
            // source.
            resultList.Add(targets[Map.FrameworkRandom.FromRange(targets.Count, 0)]);
        }
        return resultList;
    }
}
}
