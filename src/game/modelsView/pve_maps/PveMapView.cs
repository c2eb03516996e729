/*
 * Reads one PvE map: its zones and the name of its next button, which is empty when absent. The
 * zones are built with the same user that is handed to the base class.
 */
namespace Assets.game.modelsView.pve_maps
{
    using assets.framework.core.repositories;
    using assets.framework.models.users;
    using game.modelsView.pve_maps.zones;

    public class PveMapView : ModelView
    {
        public PveMapView(RawNode node, IUser user) : base(node, user)
        {
            Match3Zones = new ZonesView(node.GetNode("zones", '/'), user);
            NextButton = node.GetString("next_button", string.Empty);
        }

        public ZonesView Match3Zones { get; private set; }

        public string NextButton { get; private set; }
    }
}
