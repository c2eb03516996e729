/*
 * Base model with an Id, a flag that includes it in event paths, an Event created on demand, and a
 * sorted set of children that are either given directly or created lazily. Each attached child's
 * Event calls EventCallback, which adds this model to the call stack and re-raises the event, so
 * events bubble up through the parents. GetParent relies on this: it raises a blank-category event
 * on the model and reads from the stack which ancestors recorded themselves.
 */
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.utils;

namespace assets.framework.core.models
{
	public abstract class ModelBase
		: IModel
	{
		/// <summary>
		/// This pool is separate from the one in Event.
		/// </summary>
		private static readonly ObjectPool<CoreParams> _coreParamsPool = new ObjectPool<CoreParams>();
		private static readonly EventCategory _emptyCategory = new EventCategory(string.Empty);

		private Event _event;
		/// <summary>
		/// Sorted by the default string comparer, so GetKeys and enumeration return keys in that
		/// order.
		/// </summary>
		private SortedDictionary<string, LazyOption<IEventSource>> _children;

		#region Constructors

		protected ModelBase()
		{
		}

		protected ModelBase(string id)
		{
			Id = id;
		}

		#endregion Constructors

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region IModel

		public string Id { get; protected set; }
		public bool UseInPath { get; protected set; }

		#endregion

		#region IEventSource

		public Event Event
		{
			get { return _event ?? (_event = new Event()); }
		}

		#endregion IEventSource

		#region Children

		private SortedDictionary<string, LazyOption<IEventSource>> Children
		{
			get
			{
				return _children ?? (_children = new SortedDictionary<string, LazyOption<IEventSource>>());
			}
		}

		public IEventSource GetChild(string key)
		{
			// Throws KeyNotFoundException for an unknown key; a lazy child is created on its first
			// read.
			return Children[key].GetValue();
		}

		public IEnumerable<string> GetKeys()
		{
			foreach (string key in Children.Keys)
			{
				yield return key;
			}
		}

		public IEnumerator<KeyValuePair<string, IEventSource>> GetEnumerator()
		{
			foreach (var pair in Children)
			{
				// Enumerating creates every lazy child.
				yield return new KeyValuePair<string, IEventSource>(pair.Key, pair.Value.GetValue());
			}
		}

		public override string ToString()
		{
			return Id;
		}

		public void AddChild(string key, System.Func<IEventSource> factory, bool attach = true)
		{
			Children[key] = new LazyOption<IEventSource>()
			{
				lazy = new Lazy<IEventSource>(factory)
				{
					OnCreateValue = (source) =>
					{
						// For a lazy child, the subscription is made only when the child is first
						// created.
						if (attach)
						{
							source.Event.ServiceAttach(EventCallback);
						}
					}
				}
			};
		}

		public void AddChild(string key, IEventSource child, bool attach = true)
		{
			Children[key] = new LazyOption<IEventSource>()
			{
				value = child
			};
			if (attach)
			{
				child.Event.ServiceAttach(EventCallback);
			}
		}

		public void RemoveChild(string key)
		{
			LazyOption<IEventSource> child;
			if (Children.TryGetValue(key, out child))
			{
				// A lazy child that was not created yet is created here so it can be detached.
				child.GetValue().Event.ServiceDetach(EventCallback);
				Children.Remove(key);
			}
		}

		protected virtual void EventCallback(CoreParams cp)
		{
			cp.stack.AddModel(this);
			Event.Call(cp);
		}

		#endregion

		#region Utils

		/// <summary>
		/// Finds the nearest subscribed ancestor of exactly type T; throws if none is found,
		/// because the model itself is not added to the stack.
		/// </summary>
		public T GetParent<T>() where T : IModel
		{
			CoreParams cp = GetCoreParamsPooled();
			T child = cp.stack.Get<T>();
			cp.Clear();
			cp.Release();
			return child;
		}

		public CoreParams GetCoreParamsPooled()
		{
			CoreParams cp = _coreParamsPool.Take(() => new CoreParams(_coreParamsPool));
			cp.Init(_emptyCategory, this, null, null);
			// Each subscribed ancestor's EventCallback adds itself to cp.stack, so when this
			// returns the stack holds the ancestor chain.
			Event.Call(cp);
			return cp;
		}
		#endregion
	}
}
