/*
 * Reads one map zone: its display strings, an active flag and the zone's battles, which are built
 * with the same user. Unlike the other entries, it derives from ViewsContainer and passes nothing
 * to a base constructor, and neither the node nor the user is stored.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.modelsView.pve_maps.zones.battles;

namespace Assets.game.modelsView.pve_maps.zones
{
    public class ZoneView : ViewsContainer
    {
        public ZoneView(RawNode node, IUser user)
        {
            SocialAttachment = node.GetString("social_attachment", string.Empty);
            GlobalMapItem = node.GetString("global_map_item", string.Empty);
            Comix = node.GetString("comix", string.Empty);
            BattlesView = new BattlesView(node.GetNode("battles", '/'), user);
            SectorPrefabName = node.GetString("sector_name", string.Empty);
            // A zone counts as active unless its config says otherwise.
            Active = node.GetBool("active", true);
            GlobalMapItemImage = node.GetString("global_map_item_image", string.Empty);
        }

        public string SectorPrefabName { get; private set; }

        public string SocialAttachment { get; private set; }

        public string GlobalMapItem { get; private set; }

        public string GlobalMapItemImage { get; private set; }

        public string Comix { get; private set; }

        public bool Active { get; private set; }

        public BattlesView BattlesView { get; private set; }
    }
}
