/*
 * Maps an input number to an amount by linear interpolation over a sorted table of key-value
 * points read from the "selector" node.
 */
using assets.framework.core.repositories;
using System.Collections.Generic;
using System;

namespace Assets.framework.models.amountBuilders.calculators
{
	public class CocAmountCalculator : AmountCalculator
	{
		private readonly SortedList<int, double> _table = new SortedList<int, double>();
		private readonly int _min;

		public CocAmountCalculator(RawNode rawNode) : base(rawNode)
		{
			foreach(var i in rawNode.GetNode("selector", '/').Dictionary)
				_table[int.Parse(i.Key)] = Convert.ToDouble(i.Value);
			_min = rawNode.GetInt("min", 0);
		}

		/// <summary>
		/// Example with table {10:1.0, 20:3.0}: from=15 gives v0=10 and v1=20, so n=(2/10)*5+1=2.
		/// With from=5, v1=10 and v0 stays 0, which is not a key, so x0 counts as 0 and n=0.5
		/// truncates to 0.
		/// </summary>
		public override int Number(int @from)
		{
			var v0 = 0;
			var v1 = 0;
			foreach(var i in _table)
			{
				if(from <= i.Key)
				{
					v1 = i.Key;
					break;
				}
				v0 = i.Key;
			}
			var x0 = !_table.ContainsKey(v0) ? 0 : _table[v0];
			var x1 = !_table.ContainsKey(v1) ? 0 : _table[v1];
			var n = (int)(((x1 - x0) / (v1 - v0)) * (from - v0) + x0);
			// The result is floored at "min".
			return n >= _min ? n : _min;
		}
	}
}
