/*
 * Records the steps of a resolved Path: each collection key with the id of the model reached, the
 * first model seen of each runtime type, and the final object.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace assets.framework.models.paths {
    public class PathResult {
        private object _result;
        private readonly List<string[]> _path = new List<string[]>();
        private readonly Dictionary<Type, IHasId> _pathByType = new Dictionary<Type, IHasId>();

        public PathResult() {
        }

        /// <summary>
        /// Returns the internal list itself, so a caller's changes to it alter this result.
        /// </summary>
        public List<string[]> GetSelectors() {
            return _path;
        }

        public void SetResult(object result) {
            _result = result;
        }

        /// <summary>
        /// Only the first model of a given runtime type is kept for type lookup. Later models of
        /// the same type appear only in the step list.
        /// </summary>
        public void AddPathPart(string key, IHasId obj) {
            _path.Add(new[] {key, obj.Id});
            Type type = obj.GetType();
            if (!_pathByType.ContainsKey(type)) {
                _pathByType.Add(obj.GetType(), obj);
            }
        }

        public object Result {
            get { return _result; }
        }

        public T GetResult<T>() {
            return (T) _result;
        }

        public T GetObject<T>() {
            // Looks up by exact runtime type, so it throws when no step had type T.
            return (T) _pathByType[typeof (T)];
        }
    }
}
