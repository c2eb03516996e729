/*
 * Event categories a construction slot raises: Begin when an upgrade is assigned to it, Complete
 * when that upgrade finishes, and Bought when the slot is purchased.
 */
using assets.framework.core.events;

namespace Assets.framework.models.map {
    public class CurrentConstructionEvent : IModelEvent {
        public readonly EventCategory Begin = new EventCategory("CurrentConstruction_begin");
        public readonly EventCategory Complete = new EventCategory("CurrentConstruction_complete");
        public readonly EventCategory Bought = new EventCategory("CurrentConstruction_bought");
    }
}
