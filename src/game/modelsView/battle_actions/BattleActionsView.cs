/*
 * A keyed collection of BattleActionView entries built from a node without a user.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.battle_actions {
    public class BattleActionsView : ModelsViews<BattleActionView> {
        public BattleActionsView(RawNode node) : base(node) { }
    }
}
