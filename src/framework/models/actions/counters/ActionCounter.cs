/*
 * Counter that goes up by one each time a single named action is made. The constructor resolves
 * the action by its "action" name from the user's "actions" child, which must be an Actions
 * collection. Attach and Detach subscribe and unsubscribe the same handler on that action's made
 * category.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.framework.models.quests.triggers.counters;

namespace Assets.framework.models.actions.counters
{
	public class ActionCounter : Counter
	{
		private readonly Action _action;

		public ActionCounter(RawNode descrNode, CounterEvent counterEvent, IUser user) : base(counterEvent, user)
		{
			var actionName = descrNode.GetString("action", string.Empty);
			// The user must also be an IModel, otherwise the cast throws.
			var actions = (Actions)((IModel)user).GetChild("actions");
			_action = actions[actionName];
		}

		public override void Attach ()
		{
			_action.Event.Attach(_action.ActionEvent.made, OnActionMade, "*ActionMadeCounter -> Attach");
		}

		public override void Detach ()
		{
			_action.Event.Detach (_action.ActionEvent.made, OnActionMade);
		}

		private void OnActionMade (CoreParams cp, IModelParams param)
		{
			Inc(1);
		}
	}
}
