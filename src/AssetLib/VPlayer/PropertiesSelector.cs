/*
 * Holds two tables of numbered rules keyed by string id. Each LinckProperties entry is a predicate
 * over a parameter dictionary: it reads a Match3Map under "map" and a cell index under "linck" or
 * "cellId" (plus "element" for "10") and tests that cell. Each ChainsProperties entry adds a
 * weight to the Weight of chosen ChainAvailable entries and reports whether it picked any. Because
 * weights are added, a chain can collect weight from several rules. GetParam returns the default
 * value for a missing key, so a missing index reads cell 0.
 */
using System;
using System.Collections.Generic;
using Assets.game.match3.model;
using UniLinq;
using UnityEngine;

namespace Assets.AssetLib.VPlayer
{
    public class PropertiesSelector
    {
        public Dictionary<string, Func<Dictionary<string, object>, bool>> LinckProperties =
            new Dictionary<string, Func<Dictionary<string, object>, bool>>
            {
                {"1", ExistInTasks},
                {"2", TargetIsBuilding},
                {"3", TargetIsAnyBuilding},
                {"4", TargetIsBuffer},
                {"5", TargetIsFence},
                {"6", BonusInChain},
                {"10", TargetElement},
                {"13", TargetIsDeffence},
                {"14", ElementOnIce}
            };

        public Dictionary<string, Func<Match3Map, List<ChainAvailable>, int, bool>> ChainsProperties =
            new Dictionary<string, Func<Match3Map, List<ChainAvailable>, int, bool>>
            {
                {"7", BonusAvalableChains},
                {"8", VerticalChains},
                {"9", RandomTarget},
                {"11", IsLowerChain},
                {"12", IsUpperChain}
            };

        /// <summary>
        /// Adds the weight to every chain the map reports as bonus-available; returns true only if
        /// there was at least one.
        /// </summary>
        private static bool BonusAvalableChains(Match3Map map, List<ChainAvailable> availables, int weight)
        {
            List<ChainAvailable> list = map.GetBonusAvalableChains(availables);
            foreach (ChainAvailable chain in list)
            {
                chain.Weight += weight;
            }
            return list.Any();
        }

        private static bool RandomTarget(Match3Map map, List<ChainAvailable> availables, int weight)
        {
            // The integer overload excludes its upper bound, so with 4 chains pos is 0 to 3; for
            // an empty list Range(0, 0) returns 0 and the indexing throws
            // ArgumentOutOfRangeException.
            int pos = UnityEngine.Random.Range(0, availables.Count);
            availables[pos].Weight += weight;
            return true;
        }

        private static bool VerticalChains(Match3Map map, List<ChainAvailable> availables, int weight)
        {
            List<ChainAvailable> list = GetVerticalChains(map, availables);
            foreach (ChainAvailable chain in list)
            {
                // Adds the given weight.
                chain.Weight += weight;
            }
            return list.Any();
        }

        /// <summary>
        /// Adds the weight to the chain reaching the lowest row (the highest Row value) and returns
        /// true; with an empty list GetLowerChain returns null and the Weight access throws.
        /// </summary>
        private static bool IsLowerChain(Match3Map map, List<ChainAvailable> availables, int weight)
        {
            ChainAvailable chain = GetLowerChain(map, availables);
            chain.Weight += weight;
            return true;
        }

        private static bool IsUpperChain(Match3Map map, List<ChainAvailable> availables, int weight)
        {
            ChainAvailable chain = GetUpperChain(map, availables);
            chain.Weight += weight;
            return true;
        }

        public static bool ExistInTasks(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var linck = GetParam<int>(param, "linck");
            // The IsEmpty check short-circuits, so TasksExist is asked only about a cell that
            // holds an element.
            return !map[linck].IsEmpty && map.TasksExist(map[linck].Element).Count > 0;
        }

        public static bool TargetIsBuilding(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var linck = GetParam<int>(param, "linck");
            return map.IsBuilding(map[linck]);
        }

        public static bool TargetIsDeffence(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var linck = GetParam<int>(param, "linck");
            return map.IsDefenceBuilding(map[linck]);
        }

        public static bool TargetIsAnyBuilding(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var linck = GetParam<int>(param, "linck");
            return map.IsAnyBuilding(map[linck]);
        }

        public static bool TargetIsBuffer(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var linck = GetParam<int>(param, "linck");
            // True when the cell's type is either "sanctuary" or "max_heal".
            return map.IsTypeOf(map[linck], "sanctuary") || map.IsTypeOf(map[linck], "max_heal");
        }

        public static bool TargetIsFence(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var linck = GetParam<int>(param, "linck");
            return map.IsCategoryOf(map[linck], "fence");
        }

        public static bool BonusInChain(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var cellId = GetParam<int>(param, "cellId");
            return map.IsBonus(map[cellId]);
        }

        /// <summary>
        /// Reads "cellId" rather than "linck"; the null check on Trigger comes before its Type is
        /// read.
        /// </summary>
        public static bool ElementOnIce(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var cellId = GetParam<int>(param, "cellId");
            return map[cellId].Trigger != null && map[cellId].Trigger.Type == "ice";
        }

        public static bool TargetElement(Dictionary<string, object> param)
        {
            var map = GetParam<Match3Map>(param, "map");
            var linck = GetParam<int>(param, "linck");
            // A missing "element" key passes null to IsTypeOf.
            var element = GetParam<string>(param, "element");
            return map.IsTypeOf(map[linck], element);
        }

        /// <summary>
        /// Looks at the cells each chain would hold after its move: its Cells minus CellFrom, plus
        /// CellTo. The chain holding the greatest Row wins; the strict comparison keeps the
        /// earliest chain on ties. Chain A with rows 2, 3 and chain B with rows 3, 5: row goes to 2
        /// and 3 with A, then 5 with B, so B is returned; an empty list gives null.
        /// </summary>
        private static ChainAvailable GetLowerChain(Match3Map map, List<ChainAvailable> list)
        {
            ChainAvailable result = null;
            int row = -1;
            foreach (ChainAvailable chain in list)
            {
                List<int> cells = chain.Cells.ToList();
                cells.Remove(chain.CellFrom);
                cells.Add(chain.CellTo);
                foreach (int cell in cells)
                {
                    if (map[cell].Row > row)
                    {
                        row = map[cell].Row;
                        result = chain;
                    }
                }
            }
            return result;
        }

        private static ChainAvailable GetUpperChain(Match3Map map, List<ChainAvailable> list)
        {
            ChainAvailable result = null;
            // A starting bound of 1000 means a chain whose cells all have Row 1000 or more is
            // never picked.
            int row = 1000;
            foreach (ChainAvailable chain in list)
            {
                List<int> cells = chain.Cells.ToList();
                cells.Remove(chain.CellFrom);
                cells.Add(chain.CellTo);
                foreach (int cell in cells)
                {
                    if (map[cell].Row < row)
                    {
                        row = map[cell].Row;
                        result = chain;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A single-cell chain always counts. Otherwise it compares the columns of the first two
        /// post-move cells: Cells {10, 11}, CellFrom 10, CellTo 4 gives [11, 4], and the chain
        /// counts when cells 11 and 4 share a Col.
        /// </summary>
        private static List<ChainAvailable> GetVerticalChains(Match3Map map, List<ChainAvailable> availables)
        {
            var result = new List<ChainAvailable>();
            foreach (ChainAvailable chain in availables)
            {
                if (chain.Cells.Count == 1)
                {
                    result.Add(chain);
                }
                else
                {
                    // check move type
                    List<int> cells = chain.Cells.ToList();
                    cells.Remove(chain.CellFrom);
                    cells.Add(chain.CellTo);
                    int c1 = cells[0];
                    int c2 = cells[1];
                    if (map[c1].Col == map[c2].Col)
                    {
                        result.Add(chain);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A missing key gives default(T), 0 or null; a present value must be of exactly type T,
        /// since the unboxing cast throws InvalidCastException, for example, for a boxed long read
        /// as int.
        /// </summary>
        protected static T GetParam<T>(Dictionary<string, object> param, string key)
        {
            if (param.ContainsKey(key))
            {
                return (T) param[key];
            }
            return default(T);
        }
    }
}
