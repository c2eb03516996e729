/*
 * Categories that RequestSender raises when its service request completes or fails.
 */
namespace assets.framework.service
{
    using assets.framework.core.events;

    public class RequestEvent : IModelEvent
    {
        public EventCategory complete = new EventCategory("RequestEvent_complete");
        public EventCategory error = new EventCategory("RequestEvent_error");
    }
}
