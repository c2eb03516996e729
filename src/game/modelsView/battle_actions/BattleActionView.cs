/*
 * Describes one battle action from its node. The title, base action, description and purchase ids
 * are strings that default to empty. The damage modifier is read from the "damage_modifer" key and
 * defaults to 0.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.battle_actions {
    public class BattleActionView : ModelView {
        public string Title { get; private set; }
        public string BaseAction { get; private set; }
        public string Description { get; private set; }
        public string BuyActionId { get; private set; }
        public string BuyTransactionId { get; private set; }
        public int DamageModifer { get; private set; }

        public BattleActionView(RawNode node) : base(node) {
            Title = node.GetString("title", string.Empty);
            BaseAction = node.GetString("base_action", string.Empty);
            BuyActionId = node.GetString("buy_action_id", string.Empty);
            BuyTransactionId = node.GetString("buy_transaction_id", string.Empty);
            Description = node.GetString("description", string.Empty);
            DamageModifer = node.GetInt("damage_modifer", 0);
        }
    }
}
