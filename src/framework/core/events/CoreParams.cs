/*
 * Carries one event dispatch: its category, the user and an EventCallStack that records the path
 * the event takes as it bubbles up. Instances can be pooled and reused through Init and Clear.
 */
using assets.framework.core.models;
using assets.framework.core.utils;
using assets.framework.models.users;

namespace assets.framework.core.events
{
	public class CoreParams : Pooled
	{
		/// <summary>
		/// A static counter shared by all instances, so each instance gets a distinct hash code.
		/// </summary>
		private static int _id;
		public EventCategory category;
		public EventCallStack stack;
		public IUser user;
		private readonly int _hashCode;

		/// <summary>
		/// Passing a null pool means this instance is not tied to any pool.
		/// </summary>
		public CoreParams(EventCategory cat, IModel model, IModelParams param, IUser usr) : base(null)
		{
			stack = new EventCallStack(model, param);
			user = usr;
			category = cat;
			_hashCode = _id++;
		}

		public CoreParams(IObjectPool pool) : base(pool)
		{
			stack = new EventCallStack();
			_hashCode = _id++;
		}

		public void Init(EventCategory cat, IModel model, IModelParams param, IUser usr)
		{
			// A non-null category means the instance was used before, so its old state is cleared
			// first.
			if (category != null)
			{
				Clear();
			}
			stack.Init(model, param);
			user = usr;
			category = cat;
		}

		public void Clear()
		{
			stack.Clear();
			user = null;
			category = null;
		}

		public override int GetHashCode()
		{
			return _hashCode;
		}
	}
}
