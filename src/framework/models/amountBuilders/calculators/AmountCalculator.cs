/*
 * Base amount calculator that reads "min" and "max" (each defaulting to 0) and returns 0 unless a
 * subclass overrides Number.
 */
using assets.framework.core.repositories;

namespace Assets.framework.models.amountBuilders.calculators
{
	public class AmountCalculator
	{
		protected int Min;
		protected int Max;

		public AmountCalculator(RawNode rawNode)
		{
			Min = rawNode.GetInt("min", 0);
			Max = rawNode.GetInt("max", 0);
		}

		public virtual int Number(int @from)
		{
			return 0;
		}
	}
}
