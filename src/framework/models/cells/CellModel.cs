/*
 * Mutable state of one cell, read from its init node. A missing "free" flag makes the cell free,
 * and a missing "decal" leaves the paint id empty.
 */
using assets.framework.core.repositories;
using UnityEngine;

namespace Assets.framework.models.cells
{
	public class CellModel
	{
		#region Constructors

		public CellModel ( RawNode initNode )
		{
			Free = initNode.GetBool("free", true);
			
			PaintId = initNode.GetString("decal", string.Empty);
		}

		#endregion

		#region Properties

		public bool Free { get; set; }
		
		public string PaintId { get; set; }

		#endregion
	}
}
