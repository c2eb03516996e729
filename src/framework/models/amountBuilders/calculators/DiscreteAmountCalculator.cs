/*
 * Looks up an exact amount for an input number, keyed by the number's decimal text.
 */
using assets.framework.core.repositories;
using System.Collections.Generic;
using System;

namespace Assets.framework.models.amountBuilders.calculators
{
	public class DiscreteAmountCalculator : AmountCalculator
	{
		private readonly Dictionary<string, int> _table = new Dictionary<string, int>();
		private readonly int _default;

		public DiscreteAmountCalculator(RawNode rawNode) : base(rawNode)
		{
			foreach(var i in rawNode.GetNode("selector", '/').Dictionary)
				_table[i.Key] = Convert.ToInt32(i.Value);
			_default = rawNode.GetInt("default", 0);
		}

		public override int Number(int @from)
		{
			// Example with selector {"1":10,"2":25}: from=2 gives 25, while from=3 has no entry
			// and gives "default".
			return _table.ContainsKey(from.ToString()) ? _table[from.ToString()] : _default;
		}
	}
}
