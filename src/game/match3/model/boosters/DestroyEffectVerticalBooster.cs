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
    /// <summary>
    /// Removes the configured effect from every cell in the column of the chosen cell.
    /// </summary>
    class DestroyEffectVerticalBooster : DestroyEffectBooster
    {
        public DestroyEffectVerticalBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
        }

        protected override List<Match3Cell> GetCells(int cellId)
        {
            // The whole column is returned, whether or not its cells have the effect;
            // ActivateBooster filters them.
            return Map.GetAllCells(obj => Map[cellId].Col == obj.Col).ToList();
        }
    }
}
