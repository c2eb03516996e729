using System.Collections.Generic;
using Assets.game.match3.model.elements.effectors;
using Assets.game.match3.model.events.modelParams;
using Assets.game.match3.model.events.popupData;
using Assets.game.match3.model.goals;
using Assets.game.match3.model.lootbox;
using Assets.game.match3.model.lootbox.loot;
using Assets.game.match3.model.props;
using Assets.game.match3.model.tutor;
using Assets.game.match3.model.units.boosterCost;
using Assets.game.match3.model.wallet;
using Assets.game.match3.model.wallet.offers;
using Assets.game.match3.view.scripts;
using Assets.game.scripts.match3.view.level;
using Assets.Game.Scripts.Match3.Model.Level;
using assets.framework.core.repositories;
using Assets.framework.helpers;
using assets.framework.models.shop;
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

        /// <summary>
        /// Picks one cell with EffectType at random and caches it for the rest of the activation.
        /// </summary>
        protected override List<Match3Cell> GetCells(int cellId)
        {
            if (CachedCells.Count > 0)
            {
                return CachedCells;
            }
            var cells = Map.GetAllCells(cell => Map.IsHasEffect(cell, EffectType)).ToList();
            if (cells.Count > 0)
            {
                // Unlike the building boosters, the upper bound passed here is cells.Count, not
                // cells.Count - 1.
                CachedCells.Add(cells[Map.FrameworkRandom.FromRange(cells.Count, 0)]);
            }

            return CachedCells;
        }

        public override List<Match3Cell> GetCellsForHilight(int cellId)
        {
            return AllCellsForHilight();
        }
    }
}
