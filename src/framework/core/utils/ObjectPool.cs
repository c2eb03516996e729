/*
 * Hands out reusable objects by moving them between a passive queue of idle objects and an active
 * set of handed-out ones. Add seeds the passive queue. Take dequeues an idle object, or calls the
 * factory when none is idle, and records the object as active. Release moves an active object back
 * to the queue. Every method that touches the collections first claims a busy flag through
 * AcquireSync and clears it again on every exit path. Enumeration walks snapshot copies of the
 * active objects and then the passive ones.
 */
using System;
using System.Collections.Generic;

namespace assets.framework.core.utils
{
	public class ObjectPool<T> : IObjectPool, IEnumerable<T>
	{
		#region Pool

		/// <summary>
		/// Busy flag claimed by AcquireSync; if any exit path, including one before a throw, left
		/// it set, the next AcquireSync would spin forever.
		/// </summary>
		private bool _syncRoot;
		private readonly HashSet<T> _activeSet = new HashSet<T>();
		private readonly Queue<T> _passiveQueue = new Queue<T>();

		/// <summary>
		/// Spins, taking the lock on _passiveQueue on each pass, until the flag is clear, then sets
		/// it and returns with the lock released; the flag, not the lock, is held while the caller
		/// works.
		/// </summary>
		private void AcquireSync()
		{
			while (true)
			{
				lock (_passiveQueue)
				{
					if (!_syncRoot)
					{
						_syncRoot = true;
						return;
					}
				}
			}
		}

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

		/// <summary>
		/// Counts only active objects, although enumeration yields both active and passive ones.
		/// </summary>
		public int Count
		{
			get
			{
				return _activeSet.Count;
			}
		}

		public void Add(T obj)
		{
			AcquireSync();
			if(_passiveQueue.Contains(obj) || _activeSet.Contains(obj))
			{
				_syncRoot = false;
				throw new Exception("ObjectPool::Add - это объект уже был добавлен в ObjectPool");
			}
			_passiveQueue.Enqueue(obj);
			_syncRoot = false;
		}

		public void Release(object obj)
		{
			// The cast runs before the flag is taken, so an object of another type throws
			// InvalidCastException without leaving the pool claimed.
			T item = (T)obj;
			AcquireSync();
			if(!_activeSet.Remove(item))
			{
				_syncRoot = false;
				throw new Exception("ObjectPool::Release - activeQueue не содержит объект");
			}

			_passiveQueue.Enqueue((T)obj);
			_syncRoot = false;
		}

		public T Take(Func<T> createFunc = null)
		{
			AcquireSync();

			T t;
			if(_passiveQueue.Count == 0)
			{
				if(createFunc == null)
				{
					_syncRoot = false;
					throw new Exception("ObjectPool::Take - не задана фабрика");
				}
				// A failing factory must not leave the flag set, so the flag is cleared before the
				// exception is rethrown.
				try
				{
					t = createFunc();
				}
				catch
				{
					_syncRoot = false;
					throw;
				}
			}
			else
			{
				t = _passiveQueue.Dequeue();
			}
			_activeSet.Add(t);
			_syncRoot = false;
			return t;
		}

		/// <summary>
		/// Objects still held by callers are forgotten; releasing one later throws, because it is
		/// no longer in the active set.
		/// </summary>
		public void ClearPool()
		{
			AcquireSync();
			_passiveQueue.Clear();
			_activeSet.Clear();
			_syncRoot = false;
		}

		#endregion

		public List<T> SharedActiveQueue()
		{
			AcquireSync();
			List<T> l = new List<T>(_activeSet);
			_syncRoot = false;
			return l;
		}

		public List<T> SharedPassiveQueue()
		{
			AcquireSync();
			List<T> l = new List<T>(_passiveQueue);
			_syncRoot = false;
			return l;
		}

		/// <summary>
		/// Each snapshot claims and clears the flag on its own, so nothing is held between yields;
		/// the passive copy is made only after every active item has been yielded.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			foreach(T item in SharedActiveQueue()) yield return item;
			foreach(T item in SharedPassiveQueue()) yield return item;
		}
	}
}
