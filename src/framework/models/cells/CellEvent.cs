/*
 * Event categories for cells; Painted is raised by Cell.Paint once a decal id is stored.
 */
using assets.framework.core.events;

namespace Assets.framework.models.cells
{
	public class CellEvent : IModelEvent
	{
		#region Public fields

		public readonly EventCategory Painted = new EventCategory("cell_event_painted");
		
		#endregion
	}
}
