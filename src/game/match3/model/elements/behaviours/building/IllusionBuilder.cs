/*
 * Acts when the builder's hit points reach zero. It destroys itself and then every
 * illusion_building on the map. Each destruction raises its destroy event before its cell is
 * cleared. Finally the map's timing is set through SetMaxTimeAllCells.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.effects;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using UniLinq;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class IllusionBuilder : BuildingElementBase
    {
        public IllusionBuilder(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) :
            base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseBuilding;
            DestroyDelay = 0.5f;
        }

        protected override void Process()
        {
            if (Hp > 0) return;
            // The event is raised while the element still sits in its cell, before ClearElement
            // removes it.
            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Destroy, ActionType.None));
            Cell.ClearElement(null, true, string.Empty, true);
            var cells = Map.GetAllCells(cell => Map.IsTypeOf(cell, "illusion_building"));
            foreach (var cell in cells)
            {
                var illusionBuilding = cell.Element as IllusionBuilding;
                // Hp is forced to 0 so each illusion is destroyed no matter how much health it had
                // left.
                illusionBuilding.SetHp(0);
                illusionBuilding.Event.Call(illusionBuilding.CurrentCategory, illusionBuilding, new ElementTargetParams(illusionBuilding, ActionType.Destroy, ActionType.None));
                illusionBuilding.Cell.ClearElement(null, true, string.Empty, true);
            }

            Map.SetMaxTimeAllCells();
        }
    }
}
