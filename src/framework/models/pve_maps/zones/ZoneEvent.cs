/*
 * Event holder for a zone; its BattleEvent feeds the battles.
 */
using assets.framework.core.events;
using Assets.framework.models.pve_maps.zones.battles;

namespace Assets.framework.models.pve_maps.zones
{
	public class ZoneEvent : IModelEvent
	{
		public BattleEvent BattleEvent = new BattleEvent();
	}
}
