/*
 * A Building that only changes its timing: 1.5 seconds to destroy and 0.2 seconds to create, with
 * all other behaviour inherited.
 */
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class Boarding : Building
    {
        public Boarding(string id,
                           RawNode rawNode,
                           ElementEvent elementEvent,
                           RawNode param,
                           Match3Map map,
                           Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            DestroyDuration = 1.5f;
            CreateDuration = 0.2f;
        }
    }
}
