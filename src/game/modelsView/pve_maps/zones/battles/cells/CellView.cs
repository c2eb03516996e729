/*
 * Reads one board cell: the trigger, element, effect and decal names, a raw parameter node,
 * several flags and a teleport target. Trigger is the only value that can change after
 * construction, through SetTriggerId.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.pve_maps.zones.battles.cells
{
    public class CellView : ModelView
    {
        public CellView(RawNode rawNode) : base(rawNode)
        {
            Trigger = rawNode.GetString("trigger");
            Element = rawNode.GetString("element");
            Effect = rawNode.GetString("effect");
            // The tile paint name is read from the decal key.
            TilePaint = rawNode.GetString("decal");
            // Params is kept as an unparsed node.
            Params = rawNode.GetNode("param", '/');
            IsCreater = rawNode.GetBool("is_creater");
            IsDropdown = rawNode.GetBool("is_dropdown");
            IsPvpBuildingTask = rawNode.GetBool("pvp_building_task");
            // TeleportOut is -1 when absent.
            TeleportOut = rawNode.GetInt("teleport_out", -1);
        }

        public string Trigger { get; private set; }

        public string Element { get; private set; }

        public string Effect { get; private set; }

        public string TilePaint { get; private set; }

        public RawNode Params { get; private set; }

        public bool IsCreater { get; private set; }

        public bool IsDropdown { get; private set; }

        public bool IsPvpBuildingTask { get; private set; }

        public int TeleportOut { get; private set; }

        public void SetTriggerId(string triggerId)
        {
            Trigger = triggerId;
        }
    }
}
