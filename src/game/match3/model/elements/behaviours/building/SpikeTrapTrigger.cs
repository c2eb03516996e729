/*
 * A hidden cooldown building that sits under a cell and alternately retracts and spawns the spike
 * trap in it. On each cooldown it does nothing while another kind of building holds the cell. If a
 * spike trap is present, it raises that trap's activate event and removes it. Otherwise it builds
 * a trap from the repository node with hit points taken from the trigger. Process keeps the
 * trigger's Hp no higher than the trap's and tears both down when it hits zero.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using modelParams = Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class SpikeTrapTrigger : CooldownBuildingBase
    {
        public SpikeTrapTrigger(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            SpawnElementId = rawNode.GetString("spawn_element_id", "spike_trap");
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            DestroyDuration = 0;
            DestroyDelay = 0;
            IsVisible = false;
        }

        public string SpawnElementId { get; private set; }

        protected override void OnCooldown()
        {
            // Returns before base.OnCooldown when the cell holds a building other than the spawned
            // type.
            if (Map.IsAnyBuilding(Cell) && !Map.IsCompareId(Cell, SpawnElementId)) return;
            base.OnCooldown();
            if (Cell.Element is SpikeTrap) {
                var element = Cell.Element as SpikeTrap;
                element.Event.Call(element.CurrentCategory,
                    element,
                    new modelParams.ElementTargetParams(element, ActionType.Activate, ActionType.None));
                element.Cell.ClearElement(null, false, string.Empty, true);
            }
            else
            {
                var rawNode = Map.Match3Repository.GetNode("elements/" + SpawnElementId);
                // This reads as (Hp <= 1 || PvP) ? Hp : Hp + 1. Outside PvP, a trigger with 3 hp
                // spawns a trap with 4, while one with 1 hp spawns a trap with 1.
                rawNode.Dictionary["hp"] = Hp <= 1 || Map.BattleType == GameTypes.PvpBattle ? Hp: Hp + 1;
                // These values are written into the node the repository returned, and SetElement
                // is given that node.
                rawNode.Dictionary["max_hp"] = MaxHp;
                var spikeTrap = Cell.Element;
                if (spikeTrap != null)
                {
                    // A non-building element still in the cell gets zero destroy timing, so the
                    // trap replaces it immediately.
                    spikeTrap.DestroyDuration = 0;
                    spikeTrap.DestroyDelay = 0;
                }
                Cell.SetElement(SpawnElementId, rawNode, null, Map);
            }
        }

        protected override void Process()
        {
            var spikeTrap = Activator as SpikeTrap;
            if (spikeTrap == null) return;
            // Caps the trigger's Hp at the trap's current Hp, so damage to the trap carries into
            // the next spawn.
            if (Hp > spikeTrap.Hp) Hp = spikeTrap.Hp;
            if (Hp > 0) return;
            spikeTrap.Event.Call(spikeTrap.CurrentCategory, spikeTrap,
                new modelParams.ElementTargetParams(spikeTrap, ActionType.Destroy, ActionType.None));
            spikeTrap.Cell.ClearElement(null, true, string.Empty, true);
            // Once the trap is destroyed, the trigger removes itself through ClearTaskElement.
            Cell.ClearTaskElement(null, true, "nothing");
        }
    }
}
