/*
 * Groups the event categories raised by elements: use events for the s, bu, b, o and t prefixed
 * kinds, a prepare event, a generic element use, and creation and destruction of effect elements.
 * Match3CellEvent exposes an instance of this as its Element field.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events
{
    /// <summary>
    /// События элементов.
    /// </summary>
    public class ElementEvent : IModelEvent
    {
        /// <summary>
        /// Each key is "ElementEvent_" followed by the field name. The last two fields are the
        /// exceptions: their keys end in createEffect and destroyEffect.
        /// </summary>
        public EventCategory sUseSimple = new EventCategory("ElementEvent_sUseSimple");

        public EventCategory buUseBuilding = new EventCategory("ElementEvent_buUseBuilding");

        public EventCategory buUseFortress = new EventCategory("ElementEvent_buUseFortress");

        public EventCategory buUseInfects = new EventCategory("ElementEvent_buUseInfects");

        public EventCategory buUseGun = new EventCategory("ElementEvent_buUseGun");

        public EventCategory buUseBoss = new EventCategory("ElementEvent_buUseBoss");

        public EventCategory buUseCannon = new EventCategory("ElementEvent_buUseCannon");

        public EventCategory buUseSpecialBuilding = new EventCategory("ElementEvent_buUseSpecialBuilding");

        /// <summary>
        /// The bUse categories cover line, shifting and bomb use, matching the effects
        /// BombShiftingActivateEffect and LinedShiftingActivateEffect.
        /// </summary>
        public EventCategory bUseLined = new EventCategory("ElementEvent_bUseLined");
        public EventCategory bUseShifting = new EventCategory("ElementEvent_bUseShifting");
        public EventCategory bUseBomb = new EventCategory("ElementEvent_bUseBomb");

        /// <summary>
        /// The oUse categories cover time increase, dropdown and bonus chest use.
        /// </summary>
        public EventCategory oUseTimeInc = new EventCategory("ElementEvent_oUseTimeInc");
        public EventCategory oUseDropdown = new EventCategory("ElementEvent_oUseDropdown");
        public EventCategory oUseBonusChest = new EventCategory("ElementEvent_oUseBonusChest");

        public EventCategory onPrepare = new EventCategory("ElementEvent_onPrepare");

        public EventCategory oUseElement = new EventCategory("ElementEvent_oUseElement");

        public EventCategory tUseIceTrigger = new EventCategory("ElementEvent_tUseIceTrigger");

        /// <summary>
        /// The key is "ElementEvent_createEffect", not the field name, so anything matching by key
        /// string must use that text.
        /// </summary>
        public EventCategory createEffectElement = new EventCategory("ElementEvent_createEffect");

        /// <summary>
        /// The key is "ElementEvent_destroyEffect", not the field name.
        /// </summary>
        public EventCategory destroyEffectElement = new EventCategory("ElementEvent_destroyEffect");
        
        public ElementEvent()
        {
        }
    }
}
