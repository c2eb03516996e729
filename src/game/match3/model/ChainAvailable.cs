/*
 * Holds a list of cell indexes, a from cell, a to cell and scoring fields, and derives the chain
 * with CellFrom swapped out for CellTo.
 */
using System.Collections.Generic;

namespace Assets.game.match3.model
{
	public class ChainAvailable
	{
		public List<int> Cells = new List<int>();
		public int CellFrom;
		public int CellTo;
		public int ChainLength;
		public int Weight;
		public bool IsInteraction;

		public ChainAvailable()
		{

		}

		/// <summary>
		/// For example, Cells [3,4,5] with CellFrom 3 and CellTo 7 give [4,5,7]: every copy of
		/// CellFrom is dropped and CellTo is appended at the end.
		/// </summary>
		public List<int> GetFutureChain()
		{
			var future = new List<int>();
			foreach (var cell in Cells)
			{
				if (cell != CellFrom)
				{
					future.Add(cell);
				}
			}
			future.Add(CellTo);
			return future;
		}
	}
}
