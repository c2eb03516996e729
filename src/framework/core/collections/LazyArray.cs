/*
 * Fixed-size view over a raw node's array. FactoryManager builds each element on first access, and
 * the element is cached in a slot array sized from the node's element count. The indexer builds an
 * element, stores it and then passes it to the overridable Initialization hook. Enumeration goes
 * through the indexer, so it builds every element. Remove and Clear always throw.
 */
using System.Collections;
using System.Collections.Generic;

using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.core.collections
{
    public class LazyArray<TValue>:IEnumerable<TValue> where TValue:class
    {
        private readonly IList<TValue> _data;
        private readonly RawNode _arrayRawNode;
        private readonly IUser _user;

        public LazyArray(RawNode arrayRawNode, IUser user)
        {
            _user = user;
            _arrayRawNode = arrayRawNode;
            _data = new TValue[_arrayRawNode.Array.Count];
        }

        /// <summary>
        /// Without a user, the slot array stays null when the node or its array is null.
        /// Enumeration or indexing then throws.
        /// </summary>
        public LazyArray(RawNode arrayRawNode)
        {
            _arrayRawNode = arrayRawNode;
            if (_arrayRawNode != null && _arrayRawNode.Array != null)
                _data = new TValue[_arrayRawNode.Array.Count];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public IEnumerator<TValue> GetEnumerator()
        {
            for (var i = 0; i < _data.Count; i++)
            {
                yield return this[i];
            }
        }

        public void Remove(int key){throw new System.MethodAccessException();}
        public bool Exist(int key)
        {
            return (key >= 0) && (key<_arrayRawNode.Array.Count);
        }
        public int Count()
        {
            return this._arrayRawNode.Array.Count;
        }

        public void Clear() {throw new System.MethodAccessException();}
       
        protected TValue Factory(int key)
        {
            var rawNode = _arrayRawNode.GetNode(key);
            // A missing element node throws here, before the factory runs. The node is then
            // fetched again for the build.
            if (!rawNode.IsInit()){throw new System.Exception("Массив не содержит ноды " + key);}
            return FactoryManager.Instance.Build<TValue>(_arrayRawNode.GetNode(key), _user);
        }

        public TValue this[int key]
        {
            get { 
                // A null slot means the element is not yet built. A factory that returns null is
                // therefore called again on each access.
                if (_data[key] != null) return _data[key];
                var obj = Factory(key);
                _data[key] = obj;
                Initialization(obj); 
                return obj;
            }
        }
        /// <summary>
        /// Переопределите этот метод, если нужно произвести дополнительные манипуляции после создания объекта
        /// </summary>
        /// <param name="obj">Иницилизированый объект</param>
        protected virtual void Initialization(TValue obj){}
    }
}
