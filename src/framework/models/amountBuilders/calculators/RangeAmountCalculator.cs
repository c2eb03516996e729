/*
 * Multiplies the input by the factor of the first table key that is at least the input, falling
 * back to the last key's factor. The result is floored at "min".
 */
using assets.framework.core.repositories;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Assets.framework.models.amountBuilders.calculators
{
	public class RangeAmountCalculator : AmountCalculator
	{
		private readonly SortedList<int, double> _table = new SortedList<int, double>();
		private readonly int _min;

		public RangeAmountCalculator(RawNode rawNode) : base(rawNode)
		{
			foreach(var i in rawNode.GetNode("selector", '/').Dictionary)
				_table[int.Parse(i.Key)] = Convert.ToDouble(i.Value);
			_min = rawNode.GetInt("min", 0);
		}

		public override int Number(int @from)
		{
			// An empty selector makes Last throw InvalidOperationException. Example table {10:1.5,
			// 100:1.2}: from=5 gives 7, and from=200 gives 240.
			var n = (int)(_table.Last().Value * from);
			foreach(var i in _table)
			{
				if(from <= i.Key)
				{
					n = (int)(i.Value * from);
					break;
				}
			}
			return n >= _min ? n : _min;
		}
	}
}
