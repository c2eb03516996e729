/*
 * Draws an amount from the random source selected by the id, using the configured bounds.
 */
using assets.framework.core.repositories;
using assets.framework.models.randoms;

namespace assets.framework.models.amounts
{
	public class RangeAmount : Amount
	{
		public int Min { get; private set; }
		public int Max { get; private set; }

		public RangeAmount(RawNode rawNode) : base(rawNode)
		{
			Min = rawNode.GetInt("min", 0);
			Max = rawNode.GetInt("max", 0);
		}

		public override int Number (Randoms randoms)
		{
			// The bounds are passed as Max first, then Min.
			return randoms[_id].FromRange(Max, Min);
		}
	}
}
