/*
 * Event categories for divisions, with SetCurrent under the "set_current" key.
 */
using assets.framework.core.events;

namespace Assets.framework.models.divisions
{
	public class DivisionEvent : IModelEvent
	{
		public EventCategory SetCurrent = new EventCategory ( "set_current" );
	}
}
