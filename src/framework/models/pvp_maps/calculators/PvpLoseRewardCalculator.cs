/*
 * Rating lost after a PvP defeat. It starts from a per-Vdiv table value and shrinks as the
 * opponent's rating rises above the player's.
 */
using System;
using System.Collections.Generic;
using Assets.framework.models.pvp_maps.calculators;
using assets.framework.core.repositories;
using Assets.framework.models.amountBuilders.calculators;
using UnityEngine;

namespace Assets.framework.models.pvp_maps.calculators
{
	public class PvpLoseRewardCalculator : PvpAmountCalculator
	{
		private Dictionary<string, int> _table = new Dictionary<string, int>();
		private readonly int _default;
		private readonly int _minPvp;
		private readonly int _min;

		public PvpLoseRewardCalculator(RawNode rawNode) : base(rawNode)
		{
			foreach (var selector in rawNode.GetNode("selector", '/').Dictionary)
			{
				_table[selector.Key] = Convert.ToInt32(selector.Value);
			}
			_default = rawNode.GetInt("default", 0);
			_minPvp = rawNode.GetInt("min_pvp", 0);
			_min = rawNode.GetInt("min", 0);
		}

		/// <summary>
		/// from selects the table entry by its string form, else the default is used. For example,
		/// value 30, difference 200 and size 400 give 30 / (1 + 10^0.5) ≈ 7.2, truncated to 7 and
		/// raised to min if below it. Players at or below min_pvp lose 0, which skips min.
		/// </summary>
		override public int Number(int from)
		{
			var playerRating = Param["player_pvp"];
			if (playerRating <= _minPvp)
			{
				return 0;
			}

			var value = _default;

			if (_table.ContainsKey(from.ToString()))
			{
				value = _table[from.ToString()];
			}

			var difference = Param["difference"];
			var divisonSize = Param["divisonSize"];
			var @number = (int) ((value)/(1 + Math.Pow(10, difference/divisonSize)));
			return @number >= _min ? @number : _min;
		}
	}
}
