/*
 * Abstract cache of values keyed by TKey. The indexer returns a cached value or asks the subclass
 * Factory for one, stores it and then calls the overridable Initialization hook. The base
 * enumeration yields only values that are already built.
 */
using System.Collections;
using System.Collections.Generic;

namespace assets.framework.core.collections
{
    public abstract class LazyItems<TKey, TValue>:IEnumerable<KeyValuePair<TKey,TValue>> where TValue:class 
    {
        protected Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public abstract void Remove(TKey key);
        public abstract bool Exist(TKey key);
        public abstract int Count();
        public abstract void Clear();

        public virtual TValue this[TKey key]
        {
            get
            {
                TValue item;
                if (_items.TryGetValue(key, out item))
                    return item;
                // Factory runs before caching, so an exception there leaves nothing stored and the
                // next access tries again.
                item = Factory(key);
                _items.Add(key, item);
                // Initialization runs after caching, so a lookup of the same key made from inside
                // the hook returns the stored item.
                Initialization(item);
                return item;
            }
        }

        /// <summary>
        /// Переопределите этот метод, если нужно произвести дополнительные манипуляции после создания объекта
        /// </summary>
        /// <param name="obj">Иницилизированый объект</param>
        protected virtual void Initialization(TValue obj){}
        protected abstract TValue Factory(TKey key);

        public virtual IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (var value in _items)
            {
                yield return value;
            }
        }
    }
}
