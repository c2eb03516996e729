/*
 * Event categories for cell decals; Bought is raised by CellDecal.Buy after a successful purchase.
 */
using assets.framework.core.events;

namespace Assets.framework.models.cells
{
	public class CellDecalEvent : IModelEvent
	{
		#region Public fields

		public readonly EventCategory Bought = new EventCategory( "cell_decal_event_bought" );
		
		#endregion
	}
}
