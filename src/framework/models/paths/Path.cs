/*
 * Resolves a dotted selector string into a chain of models that starts at the user. The string is
 * split into pairs of collection key and item key. Each pair steps from the current model into a
 * child collection and then into one of its items, and every step is recorded in a PathResult.
 * Selectors can also come from a model's pooled CoreParams stack. When a Random is given,
 * non-simple item keys are matched against the collection and one eligible item is drawn.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.paths.selects;
using assets.framework.models.randoms;
using assets.framework.models.users;
using Random = assets.framework.models.randoms.Random;

namespace assets.framework.models.paths {
    public class Path {
        private readonly List<string[]> _selectors = new List<string[]>();

        private Path(IUser user, List<string[]> selectors) {
            _selectors = selectors;
            GetResult(user);
        }

        private Path(PathResult pathResult) {
            PathResult = pathResult;
        }

        /// <summary>
        /// Takes the selectors from the model's pooled CoreParams and resolves them for the model's
        /// user. It then clears the params and releases them to the pool, so they must not be read
        /// afterwards.
        /// </summary>
        private Path(ILazyModel model) {
            CoreParams coreParams = model.GetCoreParamsPooled();
            _selectors = coreParams.stack.GetPathSelectors();
            GetResult(model.User);
            coreParams.Clear();
            coreParams.Release();
        }

        private Path(IUser user, IModel model) {
            CoreParams coreParams = model.GetCoreParamsPooled();
            _selectors = coreParams.stack.GetPathSelectors();
            GetResult(user);
            coreParams.Clear();
            coreParams.Release();
        }

        public PathResult PathResult { get; private set; }

        public static Path Create(IUser user, RawNode rawNode, Randoms rnds = null) {
            List<string[]> selectors;
            Init(rawNode.GetString("selector"), out selectors);

            string rnd = rawNode.GetString("random");
            // Without a "random" value, the path is resolved directly with no pattern matching.
            if (rnd == string.Empty)
                return new Path(user, selectors);
            return GetPathWithRandom(user, selectors, rnds[rnd]);
        }

        public static Path Create(IUser user, string path, Random rnd) {
            List<string[]> selectors;
            Init(path, out selectors);

            if (rnd == null) {
                return new Path(user, selectors);
            }
            return GetPathWithRandom(user, selectors, rnd);
        }

        public static Path Create(ILazyModel model) {
            return new Path(model);
        }

        public static Path Create(IUser user, IModel model) {
            return new Path(user, model);
        }

        /// <summary>
        /// Builds the result without storing any selectors, so ToString on the returned Path gives
        /// an empty string.
        /// </summary>
        private static Path GetPathWithRandom(IUser user, IEnumerable<string[]> selectors, Random rnd) {
            PathResult pathResult = new PathResult();

            IModel objContainer = user;
            foreach (string[] selector in selectors) {
                ILazyModels ilms = (ILazyModels) objContainer.GetChild(selector[0]);
                // A simple key names one item directly. Any other key is a pattern, expanded
                // against all keys of the collection.
                if (SelectHelper.IsSimple(selector[1])) {
                    objContainer = ilms.GetChild(selector[1]);
                    pathResult.AddPathPart(selector[0], objContainer);
                }
                else {
                    List<string> keys = new List<string>();
                    keys.AddRange(ilms.GetKeys());
                    List<string> affectedKeys = SelectHelper.GetAffectedKeys(selector[1], keys);
                    List<string> filteredKeys = new List<string>();
                    foreach (var affectedKey in affectedKeys) {
                        var lazyModel = ilms.GetChild(affectedKey);
                        // Only items that are both selectable and currently available can be
                        // drawn.
                        if (lazyModel.IsSelectable && lazyModel.CheckAvailable()) {
                            filteredKeys.Add(affectedKey);
                        }
                    }
                    // If any step has no eligible item, the whole lookup returns null rather than
                    // a partial result.
                    if (filteredKeys.Count == 0) {
                        return null;
                    }
                    string s = filteredKeys[rnd.GetInt(filteredKeys.Count, true)];
                    objContainer = ilms.GetChild(s);
                    pathResult.AddPathPart(selector[0], objContainer);
                }
            }

            pathResult.SetResult(objContainer);
            return new Path(pathResult);
        }

        /// <summary>
        /// For example, "buildings.3.upgrades.1" becomes the pairs [buildings, 3] and [upgrades,
        /// 1]. An odd number of dot-separated parts throws.
        /// </summary>
        private static void Init(string path, out List<string[]> selectors) {
            selectors = new List<string[]>();
            string[] list = path.Split('.');
            if (list.Length % 2 == 1) {
                throw new Exception("Путь содержит нечетное количество параметров: " + path);
            }
            for (int i = 0; i < list.Length; i += 2) {
                selectors.Add(new[] {list[i], list[i + 1]});
            }
        }

        /// <summary>
        /// Walks each pair from the user. GetChild with the first key must yield an ILazyModels,
        /// and its GetChild with the second key becomes the next container. The last container
        /// reached is the result.
        /// </summary>
        private void GetResult(IUser user) {
            PathResult = new PathResult();

            IModel objContainer = user;
            foreach (string[] selector in _selectors) {
                ILazyModels ilms = (ILazyModels) objContainer.GetChild(selector[0]);
                objContainer = ilms.GetChild(selector[1]);
                PathResult.AddPathPart(selector[0], objContainer);
            }

            PathResult.SetResult(objContainer);
        }

        /// <summary>
        /// Joins the pairs back with dots and drops the trailing dot, giving the same form that
        /// Init parses.
        /// </summary>
        public override string ToString() {
            string str = string.Empty;
            foreach (string[] selector in _selectors) {
                str += selector[0] + "." + selector[1] + ".";
            }
            if (str.Length == 0) {
                return str;
            }
            return str.Substring(0, str.Length - 1);
        }
    }
}
