/*
 * Names the event categories a trigger raises. Each TriggerEvent instance creates its own
 * categories, so subscribers must use the categories of the trigger they listen to.
 */
using assets.framework.core.events;

namespace Assets.framework.models.quests.triggers
{
    public class TriggerEvent : IModelEvent
    {
        public EventCategory complete = new EventCategory("TriggerEvent_complete");
        public EventCategory activate = new EventCategory("TriggerEvent_activate");
        public EventCategory deactivate = new EventCategory("TriggerEvent_deactivate");
        public EventCategory fail = new EventCategory("TriggerEvent_fail");
        public EventCategory available = new EventCategory("TriggerEvent_available");
        public EventCategory buy = new EventCategory("TriggerEvent_buy");
        public EventCategory progress = new EventCategory("TriggerEvent_progress");
        public EventCategory visual_progress = new EventCategory("TriggerEvent_visual_progress");
        /// <summary>
        /// Raised by CounterTrigger.Changed with TriggerParams.
        /// </summary>
        public EventCategory change = new EventCategory("TriggerEvent_change");
    }
}
