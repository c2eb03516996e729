/*
 * Event holder for building levels; it declares no event categories of its own.
 */
using assets.framework.core.events;

namespace Assets.framework.models.buildings.levels
{
	public class LevelEvent : IModelEvent
	{
	}
}
