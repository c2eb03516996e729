/*
 * Records the path an event takes as it bubbles up. It keeps the source model, each ancestor model
 * by its runtime type, the Ids of the collections it passes through and the Ids of the models used
 * in paths.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.collections;
using assets.framework.core.models;

namespace assets.framework.core.events
{
	public class EventCallStack
	{
		/// <summary>
		/// One entry per runtime type; a later ancestor of the same type replaces an earlier one.
		/// </summary>
		private readonly Dictionary<Type, IEventSource> _stack = new Dictionary<Type, IEventSource>();
		private readonly List<string> _keys = new List<string>();
		private readonly List<string> _ids = new List<string>();

		private IModel _self;
		public IModelParams Param { get; private set; }

		public EventCallStack(IModel self, IModelParams param)
		{
			Init(self, param);
		}

		public EventCallStack()
		{
		}

		public void Init(IModel self, IModelParams param)
		{
			if (_self != null)
			{
				Clear();
			}
			_self = self;
			Param = param;
			if (_self.UseInPath)
			{
				_ids.Add(_self.Id);
			}
		}

		public void Clear()
		{
			_self = null;
			Param = null;
			_stack.Clear();
			_keys.Clear();
			_ids.Clear();
		}

		public List<string[]> GetPathSelectors()
		{
			var result = new List<string[]>();
			// Pairs _keys[i] with _ids[i], from the outermost pair inward. For example, a source
			// "sword" inside collection "items" inside model "player" gives _ids
			// ["sword","player"] and _keys ["items"], so the result is [["items","sword"]].
			for (int i = _keys.Count - 1; i >= 0; i--)
			{
				result.Add(new[]
				{
					_keys[i], _ids[i]
				});
			}
			return result;
		}


		public T GetSelf<T>() where T : IEventSource
		{
			return (T)(object)_self;
		}

		public object GetSelf()
		{
			return _self;
		}

		public string GetPathString()
		{
			string resString = string.Empty;
			foreach (var pair in GetPathSelectors())
			{
				resString += pair[0] + ".";
				resString += pair[1] + ".";
			}
			// Each part is written with a trailing dot, so the last one is trimmed off; the
			// example above gives "items.sword".
			return resString.TrimEnd(new[] {'.'});
		}

		public void AddLazyModelsKey(ILazyModels models)
		{
			_keys.Add(models.Id);
		}

		public void AddModel(IModel eventSource)
		{
			_stack[eventSource.GetType()] = eventSource;
			IModel model = eventSource;
			if (model.UseInPath)
			{
				_ids.Add(model.Id);
			}
		}

		public T Get<T>() where T : IEventSource
		{
			// Throws if no model of exactly type T was added; the key is the recorded model's
			// runtime type.
			return (T)(object)_stack[typeof(T)];
		}
	}
}
