/*
 * Picks keys at random in proportion to integer weights, using the framework random when one is
 * given and UnityEngine.Random otherwise. AddWeight and RemoveWeight change the weights and
 * rebuild the running totals each time, so GetRandom only sums and scans.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.models.randoms;
using UnityEngine;

namespace Assets.game.match3.model
{
    /// <summary>
    /// Weighted random picker. Each key keeps a running total of the weights, and a roll in [0,
    /// sum) picks the first key whose total is greater than the roll. Weights {a:2, b:3} give totals
    /// a=2, b=5.
    /// </summary>
    internal class WeghtProbability
    {
        private readonly assets.framework.models.randoms.Random _random;
        private Dictionary<object, int> _contentWeight;
        private readonly Dictionary<object, int> _contentRandoms;

        public WeghtProbability(assets.framework.models.randoms.Random random = null)
        {
            _random = random;
            _contentWeight = new Dictionary<object, int>();
            _contentRandoms = new Dictionary<object, int>();
        }

        public object GetRandom()
        {
            // With totals a=2 and b=5, a roll of 3 skips a because 2 is not above 3, and returns
            // b. With no keys there is nothing to scan, and null is returned.
            var summWeight = _contentWeight.Values.Sum();
            var r = _random == null ? UnityEngine.Random.Range(0, summWeight) : _random.FromRange(summWeight, 0);

            foreach (var pair in _contentRandoms)
            {
                if (pair.Value > r)
                {
                    return pair.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Adding an existing key replaces its weight rather than adding to it.
        /// </summary>
        public void AddWeight(object name, int weight)
        {
            if (!_contentWeight.ContainsKey(name))
            {
                _contentWeight.Add(name, weight);
            }
            else
            {
                _contentWeight[name] = weight;
            }

            UpdateRandoms();
        }

        public void RemoveWeight(object name)
        {
            if (_contentWeight.ContainsKey(name))
            {
                _contentWeight.Remove(name);
            }

            UpdateRandoms();
        }

        /// <summary>
        /// Totals follow the enumeration order of _contentWeight, which decides the range of rolls
        /// each key covers.
        /// </summary>
        private void UpdateRandoms()
        {
            _contentRandoms.Clear();

            var summ = 0;
            foreach (var pair in _contentWeight)
            {
                summ += pair.Value;
                _contentRandoms.Add(pair.Key, summ);
            }
        }
    }
}
