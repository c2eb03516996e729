/*
 * Picks a weighted amount from run-length pairs of value and count read from the "elements" node.
 */
using System.Collections.Generic;
using System;
using assets.framework.core.repositories;
using assets.framework.models.randoms;

namespace assets.framework.models.amounts
{
	public class RleSetAmount : Amount
	{
		private readonly List<int[]> _list = new List<int[]>();
		private readonly int _len;

		public RleSetAmount(RawNode rawNode) : base(rawNode)
		{
			var l = rawNode.GetNode("elements", '/').Array;
			foreach(var i in l)
			{
				// Each element must be a list holding two entries, otherwise the cast or the index
				// throws.
				var l2 = (List<object>)i;
				var v = new []{Convert.ToInt32(l2[0]), Convert.ToInt32(l2[1])};
				_list.Add(v);
			}
			foreach(var i in _list)
				_len += i[1];
		}

		/// <summary>
		/// Example with elements [[5,2],[9,3]]: _len=5, and a draw of 0-1 gives 5 while a draw of
		/// 2-4 gives 9; a draw outside 0.._len-1 throws.
		/// </summary>
		public override int Number(Randoms randoms)
		{
			var rndd = randoms[_id];
			var v = rndd.GetInt(_len, true);
			var s = 0;
			foreach(var i in _list)
			{
				if(v >= s && v < s + i[1])
					return i[0];
				s += i[1];
			}
			throw new Exception("FromRleList error");
		}
	}
}
