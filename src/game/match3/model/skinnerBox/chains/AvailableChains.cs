/*
 * Builds every registered kind of candidate swap for a cell and keeps the ones that pass the
 * checks in AvailableChain. The constructor fills a dictionary that maps each AvailableChainType
 * to a factory method for the matching subclass, and every subclass shares this instance's map.
 * The four query methods create fresh chain objects on each call. Nothing is cached, so the
 * results always reflect the map as it is at call time.
 */
using System;
using System.Collections.Generic;

namespace Assets.game.match3.model.skinnerBox.chains
{
    public class AvailableChains
    {
        /// <summary>
        /// This dictionary is public and mutable, so any entry added here takes part in every later
        /// query. A type with no entry makes the single-type getters throw KeyNotFoundException
        /// from the indexer.
        /// </summary>
        public Dictionary<AvailableChainType, Func<Match3Cell, AvailableChain>> AvailableChainDictionary =
            new Dictionary<AvailableChainType, Func<Match3Cell, AvailableChain>>();

        private readonly Match3Map _map;

        /// <summary>
        /// Registers sixteen types. Each factory method uses _map, so all chains built here read
        /// the same map.
        /// </summary>
        public AvailableChains(Match3Map map)
        {
            _map = map;
            AvailableChainDictionary[AvailableChainType.MidleHDown] = GetMidleHDown;
            AvailableChainDictionary[AvailableChainType.MidleHUp] = GetMidleHUp;
            AvailableChainDictionary[AvailableChainType.MidleVLeft] = GetMidleVLeft;
            AvailableChainDictionary[AvailableChainType.MidleVRight] = GetMidleVRight;
            AvailableChainDictionary[AvailableChainType.UpTwoLeft] = GetUpTwoLeft;
            AvailableChainDictionary[AvailableChainType.UpTwoRight] = GetUpTwoRight;
            AvailableChainDictionary[AvailableChainType.DownTwoRight] = GetDownTwoRight;
            AvailableChainDictionary[AvailableChainType.DownTwoLeft] = GetDownTwoLeft;
            AvailableChainDictionary[AvailableChainType.LeftTwoDown] = GetLeftTwoDown;
            AvailableChainDictionary[AvailableChainType.LeftTwoUp] = GetLeftTwoUp;
            AvailableChainDictionary[AvailableChainType.RightTwoDown] = GetRightTwoDown;
            AvailableChainDictionary[AvailableChainType.RightTwoUp] = GetRightTwoUp;
            AvailableChainDictionary[AvailableChainType.UpTwoDown] = GetUpTwoDown;
            AvailableChainDictionary[AvailableChainType.DownTwoUp] = GetDownTwoUp;
            AvailableChainDictionary[AvailableChainType.RightTwoLeft] = GetRightTwoLeft;
            AvailableChainDictionary[AvailableChainType.LeftTwoRight] = GetLeftTwoRight;
        }

        public List<AvailableChain> GetAvailableCombinations(Match3Cell match3Cell)
        {
            var result = new List<AvailableChain>();

            // Every registered type is built and checked, including types whose neighbours are
            // missing. Those fail inside CheckCombination, either because CellFrom is null or
            // because fewer than three cells were collected. The result order follows the
            // dictionary's enumeration.
            foreach (var chainItem in AvailableChainDictionary)
            {
                var chain = chainItem.Value.Invoke(match3Cell);
                if (chain.CheckCombination())
                {
                    result.Add(chain);
                }
            }

            return result;
        }

        public AvailableChain GetAvailableCombination(Match3Cell match3Cell, AvailableChainType type)
        {
            // Returns null instead of the object when the check fails, so a non-null result has
            // already passed.
            var chain = AvailableChainDictionary[type].Invoke(match3Cell);

            return chain.CheckCombination() ? chain : null;
        }

        public List<AvailableChain> GetAvailableChains(Match3Cell match3Cell, float maxTime)
        {
            var result = new List<AvailableChain>();

            // Uses the same loop as the combination query but calls CheckChain, which needs
            // maxTime for its window on each cell's StartTime.
            foreach (var chainItem in AvailableChainDictionary)
            {
                var chain = chainItem.Value.Invoke(match3Cell);
                if (chain.CheckChain(maxTime))
                {
                    result.Add(chain);
                }
            }

            return result;
        }

        public AvailableChain GetAvailableChain(Match3Cell match3Cell, AvailableChainType type, float maxTime)
        {
            // Throws for an unregistered type, as the combination getter does. A null result means
            // the chain test failed.
            var chain = AvailableChainDictionary[type].Invoke(match3Cell);

            return chain.CheckChain(maxTime) ? chain : null;
        }

        /// <summary>
        /// Each factory method below only constructs its subclass. The base constructor has already
        /// run InitCombination and InitChain, so the returned object is ready to check.
        /// </summary>
        private AvailableChain GetMidleHDown(Match3Cell match3Cell)
        {
            var chain = new MidleHDown(_map, match3Cell);

            return chain;
        }

        private AvailableChain GetMidleHUp(Match3Cell match3Cell)
        {
            return new MidleHUp(_map, match3Cell);
        }

        private AvailableChain GetMidleVLeft(Match3Cell match3Cell)
        {
            return new MidleVLeft(_map, match3Cell);
        }

        private AvailableChain GetMidleVRight(Match3Cell match3Cell)
        {
            return new MidleVRight(_map, match3Cell);
        }

        private AvailableChain GetUpTwoLeft(Match3Cell match3Cell)
        {
            return new UpTwoLeft(_map, match3Cell);
        }

        private AvailableChain GetUpTwoRight(Match3Cell match3Cell)
        {
            return new UpTwoRight(_map, match3Cell);
        }

        private AvailableChain GetDownTwoRight(Match3Cell match3Cell)
        {
            return new DownTwoRight(_map, match3Cell);
        }

        private AvailableChain GetDownTwoLeft(Match3Cell match3Cell)
        {
            return new DownTwoLeft(_map, match3Cell);
        }

        private AvailableChain GetLeftTwoDown(Match3Cell match3Cell)
        {
            return new LeftTwoDown(_map, match3Cell);
        }

        private AvailableChain GetLeftTwoUp(Match3Cell match3Cell)
        {
            return new LeftTwoUp(_map, match3Cell);
        }

        private AvailableChain GetRightTwoDown(Match3Cell match3Cell)
        {
            return new RightTwoDown(_map, match3Cell);
        }

        private AvailableChain GetRightTwoUp(Match3Cell match3Cell)
        {
            return new RightTwoUp(_map, match3Cell);
        }

        private AvailableChain GetUpTwoDown(Match3Cell match3Cell)
        {
            return new UpTwoDown(_map, match3Cell);
        }

        private AvailableChain GetDownTwoUp(Match3Cell match3Cell)
        {
            return new DownTwoUp(_map, match3Cell);
        }

        private AvailableChain GetRightTwoLeft(Match3Cell match3Cell)
        {
            return new RightTwoLeft(_map, match3Cell);
        }

        private AvailableChain GetLeftTwoRight(Match3Cell match3Cell)
        {
            return new LeftTwoRight(_map, match3Cell);
        }

    }
}
