/*
 * Abstract keyed collection of objects built on demand from a raw node. Initialization reads the
 * "collection" child of the init node and registers each entry under its key with a deferred call
 * to the subclass Factory. Objects given to Add are stored already built. The indexer, GetElement
 * and enumeration all return values through LazyOption.GetValue. Keys are kept in sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using assets.framework.core.models;
using assets.framework.core.repositories;

namespace assets.framework.core.collections
{
    public abstract class InstancesCollection : IEnumerable<KeyValuePair<String, Object>>
    {
        #region Data
        protected RawNode _initNode;
        #endregion Data
        #region Events

        /// <summary>
        /// Invoked from the deferred factory call with each object it builds. Objects passed to Add
        /// never reach it.
        /// </summary>
        public Action<Object> OnAddElement;

        #endregion Events
        protected abstract Object Factory(String id, RawNode initData);
        #region Content
        protected SortedDictionary<String, LazyOption<Object>> _collection = new SortedDictionary<String, LazyOption<Object>>();
        #endregion
        protected InstancesCollection(RawNode initNode)
        {
            _initNode = initNode;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public Int32 Count
        {
            get { return _collection.Count; }
        }
        public Object this[String id]
        {
            // An unknown id throws KeyNotFoundException.
            get { return _collection[id].GetValue(); }
        }

        public T GetElement<T>(string id)
        {
            return (T)_collection[id].GetValue();
        }

        public void Initialization()
        {
            // Calling Initialization a second time throws, because SortedDictionary.Add rejects
            // keys that are already present. An entry whose key was already used by Add throws the
            // same way.
            RawNode collNode = _initNode.GetNode("collection", '/');
            foreach (var rawNode in collNode)
            {
                // Copies the loop variable so that each lambda captures its own entry.
                var val = rawNode;
                _collection.Add(rawNode.Key, new LazyOption<Object>{ lazy = new assets.framework.core.models.Lazy<Object>(() =>
                {
                    var fact = Factory(val.Key, val.Value);
                    if (OnAddElement != null) OnAddElement(fact);
                    return fact;

                })} );
            }
        }

        public Boolean Exist(String id)
        {
            return _collection.ContainsKey(id);
        }
        public void Add(Int32 newId, Object obj)
        {
            Add(Convert.ToString(newId), obj);
        }
        public void Add(String newId, Object obj)
        {
            _collection.Add(newId, new LazyOption<Object>{value = obj});
        }

        public void Remove(String id)
        {
            _collection.Remove(id);
        }
        public IEnumerator<KeyValuePair<String, Object>> GetEnumerator()
        {
            foreach (var pair in _collection)
            {
                yield return new KeyValuePair<String, Object>(pair.Key, pair.Value.GetValue());
            }
        }
    }
}
