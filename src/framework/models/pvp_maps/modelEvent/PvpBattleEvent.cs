/*
 * Event categories a PvpBattle raises: Started from Start, and Completed from Complete, which Fail
 * also reaches.
 */
using assets.framework.core.events;


namespace Assets.framework.models.pvp_maps.modelEvent
{
    public class PvpBattleEvent : IModelEvent
    {
        public EventCategory Started = new EventCategory("pvp_battle_started");
        public EventCategory Completed = new EventCategory("pvp_battle_completed");
    }
}
