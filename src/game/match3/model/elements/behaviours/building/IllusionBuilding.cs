/*
 * A plain building with a 0.5 destroy delay. Its removal is driven by IllusionBuilder, which
 * destroys every illusion_building when the builder dies.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class IllusionBuilding : BuildingElementBase
    {
        public IllusionBuilding(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) :
            base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseBuilding;
            DestroyDelay = 0.5f;
        }
    }
}
