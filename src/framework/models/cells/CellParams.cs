/*
 * Empty payload passed with a cell's Painted event; it carries no data.
 */
using assets.framework.core.events;

namespace Assets.framework.models.cells
{
	internal class CellParams : IModelParams
	{
	}
}
