/*
 * Scales the input by "factor" and floors the result at the base Min.
 */
using assets.framework.core.repositories;

namespace Assets.framework.models.amountBuilders.calculators
{
	public class MultiplierAmountCalculator : AmountCalculator
	{
		private readonly double _factor;

		public MultiplierAmountCalculator(RawNode rawNode) : base(rawNode)
		{
			_factor = rawNode.GetDouble("factor", 0);
		}

		public override int Number (int from)
		{
			// The cast truncates toward zero: factor 0.5 with from=7 gives 3, which Min=5 would
			// raise to 5.
			var n = (int)(_factor * from);
			if(n < Min)
				n = Min;
			return n;
		}
	}
}
