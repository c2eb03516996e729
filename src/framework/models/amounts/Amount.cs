/*
 * Base for amounts drawn from a random source; the "random" id chooses which entry of Randoms each
 * Number call draws from.
 */
using assets.framework.core.repositories;
using assets.framework.models.randoms;

namespace assets.framework.models.amounts
{
	public abstract class Amount
	{
		protected readonly string _id;

		public abstract int Number(Randoms randoms);
	
		protected Amount(RawNode rawNode)
		{
			_id = rawNode.GetString("random", string.Empty);
		}
	}
}
