/*
 * Acts as the base for views with named children stored in a SortedDictionary. GetChild indexes
 * that dictionary and throws KeyNotFoundException for unknown keys. GetKeys yields the keys in
 * sorted order.
 */
using System.Collections.Generic;

namespace Assets.game.modelsView {
    public abstract class ViewsContainer : IChildren {
        public SortedDictionary<string, IChildren> Children { get; private set; }
        
        protected ViewsContainer() {
            Children = new System.Collections.Generic.SortedDictionary<string, IChildren>();
        }
        
        public IChildren GetChild(string key) {
            return Children[key];
        }

        public IEnumerable<string> GetKeys() {
            foreach(var key in Children.Keys)
                yield return key;
        }
    }
}
