/*
 * Base for PvP rating calculators. SetParams stores named float inputs that subclasses read in
 * Number, so it has to be called before each evaluation.
 */
using System.Collections.Generic;
using Assets.framework.models.pvp_maps.calculators;
using assets.framework.core.repositories;
using Assets.framework.models.amountBuilders.calculators;

namespace Assets.framework.models.pvp_maps.calculators
{
	public class PvpAmountCalculator : AmountCalculator
	{
		protected Dictionary<string, float> Param;

		public PvpAmountCalculator(RawNode rawNode) : base(rawNode)
		{
		}

		/// <summary>
		/// Keeps the given dictionary itself, not a copy.
		/// </summary>
		public virtual void SetParams(Dictionary<string, float> param)
		{
			Param = param;
		}
	}
}
