/*
 * Adds count, 15 by default, through ContinueWithSteps with true as the second argument, where the
 * moves booster passes false. Any id other than ui_free_add_time is counted in the same paid-use
 * counter that AddMovesBooster uses.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    internal class AddTimeBooster : BoosterMatch3
    {
        public AddTimeBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            Amount = descrNode.GetInt("count", 15);
        }

        public int Amount { get; private set; }

        protected override void ActivateBooster(List<int> cells)
        {
            if (Id == "ui_free_add_time")
            {
                Map.IsUsedFreeBooster = true;
            }
            else
            {
                Map.CountUsedPayAddMovesBooster++;
            }

            Map.ContinueWithSteps(Amount, true);
        }
    }
}
