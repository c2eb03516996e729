/*
 * Adds moves through ContinueWithSteps, taking the amount from count in the description, 5 by
 * default. The id ui_free_add_moves marks the free booster used; any other id counts as a paid
 * use.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    internal class AddMovesBooster : BoosterMatch3
    {
        public AddMovesBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            Amount = descrNode.GetInt("count", 5);
            HinderSteps = 0;
        }

        public int Amount { get; private set; }

        protected override void ActivateBooster(List<int> cells)
        {
            if (Id == "ui_free_add_moves")
            {
                Map.IsUsedFreeBooster = true;
            }
            else
            {
                Map.CountUsedPayAddMovesBooster++;
            }

            Map.ContinueWithSteps(Amount, false);
        }

        /// <summary>
        /// Returns no cells, so nothing on the board is highlighted for this booster.
        /// </summary>
        public override List<Match3Cell> GetCellsForHilight(int cellId)
        {
            return new List<Match3Cell>();
        }
    }
}
