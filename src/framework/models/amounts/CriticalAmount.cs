/*
 * Returns one of two fixed amounts depending on a random roll against "probability".
 */
using assets.framework.core.repositories;
using assets.framework.models.randoms;

namespace assets.framework.models.amounts
{
	public class CriticalAmount : Amount
	{
		public double Probability { get; private set; }

		public int Critical { get; private set; }

		public int Regular { get; private set; }

		public bool IsCritical { get; private set; }

		public CriticalAmount(RawNode rawNode) : base(rawNode)
		{
			Probability = rawNode.GetDouble("probability", 0);
			Critical = rawNode.GetInt("critical", 0);
			Regular = rawNode.GetInt("regular", 0);
		}

		public override int Number (Randoms randoms)
		{
			// IsCritical keeps the outcome of the latest roll, so read it right after Number if
			// you need to know which amount was returned.
			IsCritical = randoms[_id].GetDouble(true) <= Probability;
			return !IsCritical ? Regular : Critical;
		}
	}
}
