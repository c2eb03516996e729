/*
 * Bundles the event categories a builder map raises: the building template and current
 * construction event sets it contains, plus a category of its own for changes.
 */
using assets.framework.core.events;
using Assets.framework.models.buildings;

namespace Assets.framework.models.map {
    public class BuilderMapEvent : IModelEvent {
        public readonly BuildingTemplateEvent BuildingTemplateEvent = new BuildingTemplateEvent();
        public readonly CurrentConstructionEvent CurrentConstructionEvent = new CurrentConstructionEvent();
        public readonly EventCategory changed = new EventCategory("ResourceEvent_changed");
    }
}
