/*
 * Typed collection of battle entries; the user is handed to the base class along with the config
 * node.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.pve_maps.zones.battles
{
    public class BattlesView:ModelsViews<BattleView>
    {
        public BattlesView(RawNode node, IUser user)
            : base(node, user)
        {
        }
    }
}
