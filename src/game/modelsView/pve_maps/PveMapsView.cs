/*
 * Typed collection of PvE map entries; the user is handed to the base class along with the config
 * node.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.pve_maps
{
    public class PveMapsView:ModelsViews<PveMapView>
    {
        public PveMapsView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {
        }
    }
}
