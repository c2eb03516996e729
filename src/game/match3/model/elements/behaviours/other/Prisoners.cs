/*
 * A BuildingElementBase, not a Building, that uses the special-building event category and takes
 * 1.8 seconds to destroy.
 */
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class Prisoners : BuildingElementBase
    {
        public Prisoners(string id,
                            RawNode rawNode,
                            ElementEvent elementEvent,
                            RawNode param,
                            Match3Map map,
                            Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            DestroyDuration = 1.8f;
        }
    }
}
