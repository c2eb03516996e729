/*
 * A building type that adds no behaviour of its own and runs entirely on the Building base it
 * passes its arguments to.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class ResourceStorage : Building
    {
        public ResourceStorage(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) :
            base(id, rawNode, elementEvent, param, map, cell)
        {
        }
    }
}
