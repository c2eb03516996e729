/*
 * Wraps the records of incoming PvP attacks, building the item collection from the "items" node
 * and giving it the battle so each item can react to battle starts.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.pvp_maps;
using assets.framework.models.users;

#region

#endregion

namespace Assets.framework.models.incoming.pvp
{
    #region

    #endregion
    public class IncomingPvp : ModelBase
    {
        public IncomingPvpItems Items;

        public IncomingPvp(RawNode rawNode, IUser user, PvpBattle battle)
        {
            Items = new IncomingPvpItems(rawNode.GetNode("items", '/'), user, battle);
        }
    }
}
