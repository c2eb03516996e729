/*
 * An ice trigger that also leaves a bonus chest. Once its cell is empty and it has no activator,
 * it runs the ice trigger's removal and then places a bonus_chest element in the emptied cell.
 */
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;
using Assets.game.match3.model.elements.behaviours.other;

using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.trigger
{
    public class ChestTrigger : IceTrigger
    {
        public ChestTrigger(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
        }

        protected override void Process()
        {
            if (Cell.IsEmpty && Activator == null)
            {
                // The inherited Process runs first, clearing the task element before the chest is
                // placed.
                base.Process();
                Cell.SetElement("bonus_chest", Map.Match3Repository.GetNode("elements/bonus_chest"), null, Map, true);
            }
        }
    }
}
