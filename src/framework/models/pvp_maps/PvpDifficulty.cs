/*
 * Picks a difficulty for a division by a weighted draw from the "set" table, where each division
 * id maps to a list of [value, probability] pairs.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using UnityEngine;
using System;
using assets.framework.core.models;

namespace Assets.framework.models.pvp_maps
{
	public class PvpDifficulty : ModelBase
	{
		private readonly Dictionary<string, object> _trueDifficulties;

		public PvpDifficulty(RawNode node)
		{
			_trueDifficulties = node.GetNode("set", '/').Dictionary;
		}

		/// <summary>
		/// Walks a running sum against a uniform dice. For example, pairs [a, 0.3] and [b, 0.7]
		/// with dice 0.5 give b. Returns null when dice is not below the total, and an unknown
		/// division id throws.
		/// </summary>
		public string Get(string divisionId)
		{
			List<object> var = (List<object>)_trueDifficulties[divisionId];
			double probAccum = 0;
			var dice = UnityEngine.Random.Range(0f, 1f);

			foreach (var variant in var)
			{
				var difficulty = (List<object>)variant;
				string value = (string)difficulty[0];
				double prob = Convert.ToDouble(difficulty[1]);
				if (probAccum + prob > dice) {
					return value;
				}
				probAccum += prob;
			}

			return null;
		}
	}
}
