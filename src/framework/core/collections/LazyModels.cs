/*
 * Holds a keyed collection of models whose key set comes from a description node, and builds each
 * model only when its key is first accessed. Factory takes the child description node and the
 * matching init node, passes them to the subclass's PublicFactory, and subscribes to the new
 * model's Event. When a child raises an event, EventCallback adds this collection's Id to the call
 * stack and re-raises the event on the collection's own Event, so the event moves up the tree.
 * Keys are read once, sorted and cached, so they are always listed in a fixed order.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.core.collections
{
	public abstract class LazyModels<TValue> : LazyItems<string, TValue>
		, ILazyModels
		where TValue : class, ILazyModel
	{
		private readonly RawNode _descrNode;
		private readonly RawNode _initNode;
		private readonly IModelEvent _modelEvent;
		private readonly IUser _user;
		/// <summary>
		/// Sorted copy of the description keys, built on the first GetKeys call; later changes to
		/// the description dictionary are not picked up.
		/// </summary>
		private string[] _copyKeys;
		private Event _event;

		protected LazyModels(string id, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
		{
			Id = id;
			_descrNode = descrNode;
			_initNode = initNode;
			_modelEvent = modelEvent;
			_user = user;
		}

		public string Id { get; private set; }

		protected override void Initialization(TValue lazyModel)
		{
			lazyModel.Initialization();
		}

		#region Factory

		public abstract TValue PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user);

		#endregion

		#region ILazyModels

		public IUser User
		{
			get { return _user; }
		}

		public Event Event
		{
			get { return _event ?? (_event = new Event()); }
		}

		#endregion

		public ILazyModel GetChild(string key)
		{
			return this[key];
		}

		/// <summary>
		/// Fills the list through GetEnumerator, so every item in the description is created.
		/// </summary>
		public List<KeyValuePair<string, TValue>> CreateAll()
		{
			return new List<KeyValuePair<string, TValue>>(this);
		}


		/// <summary>
		/// Uses the indexer for each sorted key, so enumerating creates any item not yet built.
		/// </summary>
		public override IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
		{
			foreach (string key in GetKeys())
			{
				yield return new KeyValuePair<string, TValue>(key, this[key]);
			}
		}

		public IEnumerable<string> GetKeys()
		{
			if (_copyKeys == null)
			{
				_copyKeys = new string[_descrNode.Dictionary.Count];
				_descrNode.Dictionary.Keys.CopyTo(_copyKeys, 0);
				// Sorting with the invariant culture gives a stable order; for example keys
				// "b","a" are stored as ["a","b"].
				Array.Sort(_copyKeys, StringComparer.InvariantCulture);
			}

			foreach (string key in _copyKeys)
			{
				yield return key;
			}
		}

		/// <summary>
		/// Only the created item is dropped; the key stays in the description, so Exist, Count and
		/// GetKeys still report it.
		/// </summary>
		public override void Remove(string key)
		{
			_items.Remove(key);
		}

		/// <summary>
		/// Exist and Count answer from the description node, not from the items already created.
		/// </summary>
		public override bool Exist(string key)
		{
			return _descrNode.CheckKey(key);
		}

		public override int Count()
		{
			return _descrNode.Dictionary.Count;
		}

		public override void Clear()
		{
			_items.Clear();
		}


		private RawNode GetNodeByKey(string key)
		{
			RawNode childNode = _descrNode.GetNode(key);
			// A key missing from the description is an error here and is not returned as null.
			if (!childNode.IsInit())
			{
				throw new Exception("Словарь не содержит ноды " + key);
			}
			return childNode;
		}

		protected override TValue Factory(string key)
		{
			RawNode childNode = GetNodeByKey(key);
			TValue model = PublicFactory(key, childNode, _initNode.GetNode(key), _modelEvent, _user);
			// Subscribing here lets the child's events bubble up through EventCallback.
			model.Event.ServiceAttach(EventCallback);
			return model;
		}

		private void EventCallback(CoreParams cp)
		{
			cp.stack.AddLazyModelsKey(this);
			Event.Call(cp);
		}
	}
}
