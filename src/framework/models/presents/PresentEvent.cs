/*
 * Event categories for presents: Receive when a pending present is taken, and Send when one is
 * sent.
 */
using assets.framework.core.events;

namespace Assets.framework.models.presents {
    public class PresentEvent : IModelEvent {
        public readonly EventCategory Receive = new EventCategory("present_receive");
        public readonly EventCategory Send = new EventCategory("present_send");
    }
}
