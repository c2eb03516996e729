/*
 * Rating won after a PvP victory: the table value times the complement of the lose curve, scaled
 * by the star percentage.
 */
using System;
using System.Collections.Generic;
using Assets.framework.models.pvp_maps.calculators;
using assets.framework.core.repositories;
using Assets.framework.models.amountBuilders.calculators;
using UnityEngine;

namespace Assets.framework.models.pvp_maps.calculators
{
	public class PvpWinRewardCalculator : PvpAmountCalculator
	{
		private Dictionary<string, int> _table = new Dictionary<string, int>();
		private readonly int _default;
		private readonly int _min;

		public PvpWinRewardCalculator(RawNode rawNode) : base(rawNode)
		{
			foreach (var selector in rawNode.GetNode("selector", '/').Dictionary)
			{
				_table[selector.Key] = Convert.ToInt32(selector.Value);
			}
			_default = rawNode.GetInt("default", 0);
			_min = rawNode.GetInt("min", 0);
		}

		/// <summary>
		/// For example, value 30, difference 200 and size 400 give 30 × (1 − 1/(1 + 10^0.5)) ≈
		/// 22.8. That yields 22 at 100 stars and 15 at 66 stars. Results below min are raised to
		/// min.
		/// </summary>
		override public int Number(int from)
		{
			var value = _default;

			if (_table.ContainsKey(from.ToString()))
			{
				value = _table[from.ToString()];
			}

			var difference = Param["difference"];
			var divisonSize = Param["divisonSize"];
			var stars = Param["stars"];

			var localizedStars = stars/100;

			var rewardChoices = (value)*(1 - 1 / (1 + Math.Pow(10, difference / divisonSize)));
			var @number = (int)(rewardChoices * localizedStars);

			return @number >= _min ? @number : _min;
		}
	}
}
