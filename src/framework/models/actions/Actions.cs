/*
 * Keyed collection of Action models that share one ActionEvent instance, which is kept here under
 * its concrete type.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.actions
{
	public class Actions : LazyModels<Action>
    {
		public ActionEvent ActionEvent { get; private set; }

        public Actions(string key, RawNode descrNode, RawNode initNode, ActionEvent modelEvent, IUser user) : base(key, descrNode, initNode, modelEvent, user)
		{
			ActionEvent = modelEvent;
		}

		/// <summary>
		/// The event given here is cast to ActionEvent, so any other IModelEvent throws
		/// InvalidCastException.
		/// </summary>
		public override Action PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
		{
			return new Action(key, descrNode, initNode, (ActionEvent)modelEvent, user);
		}
    }
}
