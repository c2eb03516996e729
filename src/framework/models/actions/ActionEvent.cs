/*
 * Declares the single event category that an action raises once it has been made.
 */
using assets.framework.core.events;

namespace Assets.framework.models.actions
{
	public class ActionEvent : IModelEvent
	{
		public readonly EventCategory made = new EventCategory("action_made");
	}
}
