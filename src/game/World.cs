/*
 * Holds the player and the user collection built from the initial data node.
 */
using assets.framework.core.collections;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.bundles.repositories;

namespace Assets.game
{
    public class World
    {
        public World(Player player, RawNode initNode, Repositories repositories)
        {
            Player = player;

            // Users are built from the node that GetNode returns for "users" with the '/'
            // character.
            Users = new LazyDictionary<IUser>(initNode.GetNode("users", '/'));
        }

        public LazyDictionary<IUser> Users { get; private set; }
        public Player Player { get; private set; }
    }
}
