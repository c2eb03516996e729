/*
 * Holds the two event categories, Create and Destroy, that are raised for an element's effect.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events
{
    /// <summary>
    /// События эффекта элемента.
    /// </summary>
    public class EffectElementEvent : IModelEvent
    {
        /// <summary>
        /// Each instance builds its own categories, keyed by the strings given here.
        /// </summary>
        public EventCategory Create = new EventCategory("EffectElementEvent_Create");
        public EventCategory Destroy = new EventCategory("EffectElementEvent_Destroy");

        public EffectElementEvent()
        {
        }
    }
}
