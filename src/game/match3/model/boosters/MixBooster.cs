/*
 * Reshuffles the board as a booster: it asks the map to rebuild its layout and broadcasts the
 * result through the rebuild event with the user attached. The cell queries return nothing, so no
 * cell is targeted or drawn for this booster.
 */
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    internal class MixBooster : BoosterMatch3
    {
        public MixBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) {}

        protected override void ActivateBooster(List<int> cells)
        {
            var rebuildParams = Map.RebuildMap();
            // Marks the rebuild as booster-caused so rebuild event listeners can tell it apart.
            rebuildParams.FromBooster = true;
            Map.Event.Call(Map.Match3MapEvent.rebuild, Map, rebuildParams, User);
        }

        protected override List<Match3Cell> GetCells(int cellId) {
            return new List<Match3Cell>();
        }

        public override List<Match3Cell> GetCellsForView(int cellId)
        {
            return new List<Match3Cell>();
        }
    }
}
