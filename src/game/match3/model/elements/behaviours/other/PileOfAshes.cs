/*
 * A Building that uses the special-building event category and takes 0.3 seconds to create, with
 * all other behaviour inherited.
 */
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class PileOfAshes : Building
    {
        public PileOfAshes(string id,
                              RawNode rawNode,
                              ElementEvent elementEvent,
                              RawNode param,
                              Match3Map map,
                              Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            CreateDuration = 0.3f;
        }
    }
}
