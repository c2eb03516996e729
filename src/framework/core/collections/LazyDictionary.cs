/*
 * Lazy string-keyed map over a raw node's dictionary. LazyItems caches the built values, while
 * keys, existence and count come from the node itself. Factory fetches the child node by key, with
 * '/' as the path separator. PublicFactory then builds it through FactoryManager, passing the user
 * only when one was given. Remove and Clear only drop cached values, so a removed key still exists
 * and is rebuilt on its next access.
 */
using System;
using System.Collections.Generic;

using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.core.collections
{
    public class LazyDictionary<TValue>:LazyItems<string, TValue> where TValue:class
    {
        protected RawNode _dictionaryRawNode;
        protected readonly IUser _user;


        public LazyDictionary(RawNode dictionaryRawNode, IUser user)
        {
            
            _dictionaryRawNode = dictionaryRawNode;
            _user = user;
        }

        public LazyDictionary(RawNode dictionaryRawNode)
        {

            _dictionaryRawNode = dictionaryRawNode;
        }

        public override IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
        {
            // Enumeration walks the node's keys rather than the cache, building any value not yet
            // built.
            if (_dictionaryRawNode.Dictionary != null)
            {
                foreach (var key in _dictionaryRawNode.Dictionary.Keys)
                {
                    yield return new KeyValuePair<string, TValue>(key, this[key]);
                }
            }
        }

        public override void Remove(string key){_items.Remove(key);}

        public override bool Exist(string key)
        {
            return _dictionaryRawNode.CheckKey(key);
        }

        public override int Count()
        {
            // Throws when the node has no dictionary, whereas enumeration yields nothing in that
            // case.
            return _dictionaryRawNode.Dictionary.Count;
        }

        public override void Clear()
        {
            _items.Clear();
        }

        protected override TValue Factory(string key)
        {

            var rawNode = _dictionaryRawNode.GetNode(key,'/');
            if (!rawNode.IsInit()){throw new Exception("Словарь не содержит ноды " + key);}
            return PublicFactory(rawNode);
        }
        protected virtual TValue PublicFactory(RawNode node) {
            return (_user == null)
                       ? FactoryManager.Instance.Build<TValue>(node)
                       : FactoryManager.Instance.Build<TValue>(node, _user);
 
        }
    }
}
