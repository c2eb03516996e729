/*
 * Keeps reusable objects in a passive queue of idle objects and an active set of handed-out ones,
 * with no locking or busy flag. Add seeds the queue, Take moves an object to the active set
 * (creating one through the factory when the queue is empty), and Release moves it back.
 * Enumeration yields snapshot copies of the active objects, then the passive ones.
 */
using System;
using System.Collections.Generic;

namespace assets.framework.core.utils
{
	public class SimpleObjectPool<T> : IObjectPool, IEnumerable<T>
	{
		#region Pool

		private readonly HashSet<T> _activeSet = new HashSet<T>();
		private readonly Queue<T> _passiveQueue = new Queue<T>();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int ActiveCount()
		{
			return _activeSet.Count;
		}

		public int PassiveCount()
		{
			return _passiveQueue.Count;
		}

		public int Count
		{
			get
			{
				return _activeSet.Count;
			}
		}

		public void Add(T obj)
		{
			// Duplicates are checked across both collections, so an object can be registered with
			// the pool only once.
			if(_passiveQueue.Contains(obj) || _activeSet.Contains(obj))
				throw new Exception("ObjectPool::Add - это объект уже был добавлен в ObjectPool");
			_passiveQueue.Enqueue(obj);
		}

		public void Release(object obj)
		{
			// The same object is cast twice; a value of another type throws InvalidCastException
			// before either collection changes.
			if(!_activeSet.Remove((T)obj))
				throw new Exception("ObjectPool::Release - activeQueue не содержит объект");
			_passiveQueue.Enqueue((T)obj);
		}

		/// <summary>
		/// The factory is called only when no idle object exists; if it throws, neither collection
		/// has changed.
		/// </summary>
		public T Take(Func<T> createFunc = null)
		{
			T t;
			if(_passiveQueue.Count == 0)
			{
				if(createFunc == null)
					throw new Exception("ObjectPool::Take - не задана фабрика");
				t = createFunc();
			}
			else
			{
				t = _passiveQueue.Dequeue();
			}
			_activeSet.Add(t);
			return t;
		}

		/// <summary>
		/// Objects still held by callers are forgotten, so releasing one of them afterwards throws.
		/// </summary>
		public void ClearPool()
		{
			_passiveQueue.Clear();
			_activeSet.Clear();
		}

		#endregion

		public List<T> SharedActiveQueue()
		{
			List<T> l = new List<T>(_activeSet);
			return l;
		}

		public List<T> SharedPassiveQueue()
		{
			List<T> l = new List<T>(_passiveQueue);
			return l;
		}

		public IEnumerator<T> GetEnumerator()
		{
			foreach(T item in SharedActiveQueue()) yield return item;
			foreach(T item in SharedPassiveQueue()) yield return item;
		}
	}
}
