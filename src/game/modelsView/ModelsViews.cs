/*
 * Holds a keyed collection of views built from a dictionary node by the LazyDictionary base,
 * optionally with a user. It implements IChildren, so it can be browsed by key like a
 * ViewsContainer: GetChild returns the indexed entry and GetKeys yields each key.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using System.Collections.Generic;
using assets.framework.core.collections;

namespace Assets.game.modelsView {
    public class ModelsViews<T> : LazyDictionary<T>, IChildren where T : class, IChildren {
        public ModelsViews(RawNode dictionaryRawNode) : base(dictionaryRawNode) {
            
        }
        
        public ModelsViews(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user) {
            
        }

        public IChildren GetChild(string key) {
            return this[key];
        }

        /// <summary>
        /// A deferred iterator that walks the pairs each time it is enumerated.
        /// </summary>
        public IEnumerable<string> GetKeys() {
            foreach(var kv in this)
                yield return kv.Key;
        }
    }
}
