/*
 * Typed collection of zone entries; the user is handed to the base class along with the config
 * node.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.pve_maps.zones
{
    public class ZonesView:ModelsViews<ZoneView>
    {
        public ZonesView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {
        }
    }
}
