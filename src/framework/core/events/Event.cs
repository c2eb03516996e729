/*
 * Dispatches events to two kinds of subscribers. Service handlers receive every call. Categorized
 * handlers receive only calls of their category, together with the params from the call stack.
 * Each call runs the service handlers first and then the handlers for that category. Both lists
 * are copied before they are run, so a handler can attach or detach while a call is in progress.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.models;
using assets.framework.core.utils;
using assets.framework.models.users;

namespace assets.framework.core.events
{
	public class Event
	{
		/// <summary>
		/// One static pool shared by all Event instances.
		/// </summary>
		private static readonly ObjectPool<CoreParams> _coreParamsPool = new ObjectPool<CoreParams>();
		private readonly Dictionary<EventCategory, List<Action<CoreParams, IModelParams>>> _categorizedHandlers = new Dictionary<EventCategory, List<Action<CoreParams, IModelParams>>>();
		private readonly List<Action<CoreParams>> _handlers = new List<Action<CoreParams>>();

		#region Service

		public void ServiceAttach(Action<CoreParams> func)
		{
			_handlers.Add(func);
		}

		public void ServiceDetach(Action<CoreParams> func)
		{
			_handlers.Remove(func);
		}

		#endregion

		#region Categorized

		private void InnerAttach(EventCategory category, Action<CoreParams, IModelParams> func)
		{
			List<Action<CoreParams, IModelParams>> handlers = null;
			_categorizedHandlers.TryGetValue(category, out handlers);
			if (handlers == null)
			{
				handlers = new List<Action<CoreParams, IModelParams>>();
				_categorizedHandlers[category] = handlers;
			}
			handlers.Add(func);
		}

		public void Attach(EventCategory category, Action<CoreParams, IModelParams> func, string debugMessage)
		{
			InnerAttach(category, func);
		}

		private void InnerDetach(EventCategory category, Action<CoreParams, IModelParams> func)
		{
			List<Action<CoreParams, IModelParams>> handlers;
			if (_categorizedHandlers.TryGetValue(category, out handlers))
			{
				handlers.Remove(func);
			}
		}

		public void Detach(EventCategory category, Action<CoreParams, IModelParams> func)
		{
			InnerDetach(category, func);
		}

		private void InnerCallCheck(CoreParams cp)
		{
			if (_handlers.Count == 0)
			{
				return;
			}
			// Runs over a copy so handlers can change _handlers during the call without breaking
			// the loop.
			foreach (var handler in new List<Action<CoreParams>>(_handlers))
			{
				handler(cp);
			}
		}

		private void InnerCall(CoreParams cp)
		{
			InnerCallCheck(cp);
			List<Action<CoreParams, IModelParams>> handlers;
			// Categories are matched by instance, since EventCategory overrides GetHashCode but
			// not Equals.
			if (!_categorizedHandlers.TryGetValue(cp.category, out handlers))
			{
				return;
			}
			foreach (var handler in new List<Action<CoreParams, IModelParams>>(handlers))
			{
				handler(cp, cp.stack.Param);
			}
		}

		public void Call(CoreParams cp)
		{
			InnerCall(cp);
		}

		public void Call(EventCategory category, IModel self, IModelParams modelParams = null, IUser user = null)
		{
			// Takes a pooled CoreParams, or creates a new one bound to this pool.
			CoreParams cp = _coreParamsPool.Take(() => new CoreParams(_coreParamsPool));
			cp.Init(category, self, modelParams, user);
			InnerCall(cp);
			// The params are cleared and returned to the pool right after the call, so handlers
			// must not keep cp.
			cp.Clear();
			cp.Release();
		}

		#endregion
	}
}
