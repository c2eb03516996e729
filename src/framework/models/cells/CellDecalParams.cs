/*
 * Carries the purchased CellDecal as the payload of the Bought event.
 */
using assets.framework.core.events;

namespace Assets.framework.models.cells
{
	public class CellDecalParams : IModelParams
	{
		public CellDecalParams ( CellDecal cellDecal )
		{
			this.CellDecal = cellDecal;
		}

		public CellDecal CellDecal { get; private set; }
	}
}
