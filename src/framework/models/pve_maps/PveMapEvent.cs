/*
 * Event holder for a map; its ZoneEvent feeds the zones.
 */
using assets.framework.core.events;
using Assets.framework.models.pve_maps.zones;

namespace Assets.framework.models.pve_maps
{
	public class PveMapEvent : IModelEvent
	{
		public readonly ZoneEvent ZoneEvent = new ZoneEvent();
	}
}
