/*
 * Ballista is the FireMage behaviour with a single change: after the FireMage constructor runs,
 * the effect delay is set to 0.05 seconds.
 */
namespace Assets.game.match3.model.elements.behaviours.building
{
    using Assets.game.match3.model.events.modelParams;

    using assets.framework.core.repositories;
    using assets.framework.models.users;

    using UnityEngine;

    public class Ballista : FireMage
    {
        public Ballista(
            string id,
            RawNode rawNode,
            global::Assets.game.match3.model.events.ElementEvent elementEvent,
            RawNode param,
            Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            this.EffectDelay = 0.05f;
        }
    }
}
