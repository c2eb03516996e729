/*
 * LazyModel is a ModelBase that holds its description and init nodes, its event sink and its user,
 * and is always included in event paths. A model can be built from its own description node, or
 * from a template whose description and selectability it reuses. The generic LazyModel<T> wraps a
 * Lazy<T> over the overridable Factory method. Factory returns null by default, so Model stays
 * null and is created again on each access until a subclass returns a value.
 */
using System;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.core.models
{
	public class LazyModel<T> : LazyModel where T : class
	{
		private readonly Lazy<T> _lazy;

		public LazyModel(string id, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
			: base(id, descrNode, initNode, modelEvent, user)
		{
			_lazy = new Lazy<T>(Factory);
		}

		public LazyModel(string id, LazyModel template, RawNode initNode, IModelEvent modelEvent, IUser user)
			: base(id, template, initNode, modelEvent, user)
		{
			_lazy = new Lazy<T>(Factory);
		}

		protected T Model
		{
			get { return _lazy.Value; }
		}

		public bool IsValueCreated
		{
			get { return _lazy.IsValueCreated; }
		}

		public void Create()
		{
			_lazy.Create();
		}

		protected virtual T Factory()
		{
			return null;
		}
	}

	public class LazyModel : ModelBase
		, ILazyModel
	{
		protected IModelEvent _modelEvent;
		protected RawNode _initNode;
		protected RawNode _descrNode;
		protected IUser _user;
		protected LazyModel _template;

		public LazyModel(string id, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) : base(id)
		{
			UseInPath = true;
			_user = user;
			_descrNode = descrNode;
			_initNode = initNode;
			_modelEvent = modelEvent;
			// "select" defaults to true when the description does not give it.
			IsSelectable = _descrNode.GetBool("select", true);
		}

		public LazyModel(string id, LazyModel template, RawNode initNode, IModelEvent modelEvent, IUser user) : base(id)
		{
			UseInPath = true;
			_template = template;
			_initNode = initNode;
			// A model built from a template shares the template's description node and copies its
			// IsSelectable.
			_descrNode = template._descrNode;
			IsSelectable = template.IsSelectable;
			_modelEvent = modelEvent;
			_user = user;
		}

		public bool IsSelectable { get; private set; }

		public T GetTemplate<T>() where T : LazyModel
		{
			return (T)(object)_template;
		}


		#region ILazyModel

		public IUser User
		{
			get { return _user; }
		}

		public virtual void Initialization()
		{
		}

		#endregion

		#region CheckAvailable

		public virtual bool CheckAvailable()
		{
			return true;
		}

		/// <summary>
		/// Adds this model to the call stack, then re-raises the event on its own Event.
		/// </summary>
		protected override void EventCallback(CoreParams cp)
		{
			cp.stack.AddModel(this);
			Event.Call(cp);
		}

		#endregion
	}
}
