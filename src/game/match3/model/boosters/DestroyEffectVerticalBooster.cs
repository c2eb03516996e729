/*
 * Effect-removal booster whose area is the whole column of the tapped cell; the removal and
 * availability rules come from DestroyEffectBooster.
 */
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UniLinq;

namespace Assets.game.match3.model.boosters
{
    class DestroyEffectVerticalBooster : DestroyEffectBooster
    {
        public DestroyEffectVerticalBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            // Every field cell that shares the tapped cell's Col is returned.
            return Map.GetAllCells(obj => Map[cellId].Col == obj.Col).ToList();
        }
    }
}
