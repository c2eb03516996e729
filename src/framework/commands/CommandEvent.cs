/*
 * Declares the two event categories a command manager raises: one for completion and one for
 * error.
 */
using assets.framework.core.events;

namespace assets.framework.commands
{
    public class CommandEvent:IModelEvent
    {
        public EventCategory complete = new EventCategory("CommandEvent_complete");
        public EventCategory error = new EventCategory("CommandEvent_error");
    }
}
