/*
 * Event categories raised by PveBattle when it starts, completes or fails.
 */
using assets.framework.core.events;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class BattleEvent : IModelEvent
	{
		public EventCategory Started = new EventCategory("battle_started");
		public EventCategory Completed = new EventCategory("battle_completed");
		public EventCategory Failed = new EventCategory("battle_failed");
	}
}
