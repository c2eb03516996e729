/*
 * Holds the single completed category that an Association raises when its condition is met.
 */
using assets.framework.core.events;

namespace Assets.framework.models.quests.triggers.associations
{
    public class AssociationEvent : IModelEvent
    {
        public EventCategory completed = new EventCategory("AssociationEvent_completed");
    }
}
