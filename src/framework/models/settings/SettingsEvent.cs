/*
 * Event categories for settings. Changed fires from Settings when a new snapshot is published.
 */
using assets.framework.core.events;

namespace Assets.framework.models.settings
{
    public class SettingsEvent : IModelEvent
    {
        public EventCategory Changed = new EventCategory("settings_changed");
    }
}
