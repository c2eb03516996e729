/*
 * Holds incoming PvP items in a lazy dictionary. The factory uses each node's key as the item's
 * user id and shares the battle with every item.
 */
using assets.framework.core.collections;
using assets.framework.core.repositories;
using Assets.framework.models.pvp_maps;
using assets.framework.models.users;

namespace Assets.framework.models.incoming.pvp
{
    public class IncomingPvpItems : LazyDictionary<IncomingPvpItem>
    {
        private readonly PvpBattle _battle;

        public IncomingPvpItems(RawNode initNode, IUser user, PvpBattle battle) : base(initNode, user)
        {
            _battle = battle;
        }

        #region Overrides of LazyDictionary<IncomingPvpItem>

        protected override IncomingPvpItem PublicFactory(RawNode node)
        {
            return new IncomingPvpItem(node.Key, node, _battle);
        }

        #endregion
    }
}
