/*
 * A plain building that raises an activate event in its category and clears its cell once its hit
 * points are gone; while Hp stays above zero, Process does nothing.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Building : BuildingElementBase
    {
        public Building(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            // Uses the ordinary building category rather than the special one set by the cooldown
            // buildings.
            CurrentCategory = _elementEvent.buUseBuilding;
        }

        protected override void Process()
        {
            if ((Hp > 0))
            {
                return;
            }
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.Activate));
            Cell.ClearElement(null, true, string.Empty, true);
        }
    }
}
