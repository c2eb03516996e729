/*
 * Cell-level event categories: element events nested under Element, plus clear and set categories
 * for the e and t prefixed kinds.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events
{
    public class Match3CellEvent : IModelEvent
    {
        /// <summary>
        /// Element events are reached through the cell, as in a map's Match3Cell.Element.
        /// </summary>
        public ElementEvent Element = new ElementEvent();
        public EventCategory eClear = new EventCategory("Match3CellEvent_eClear");
        public EventCategory eSet = new EventCategory("Match3CellEvent_eSet");

        public EventCategory tClear = new EventCategory("Match3CellEvent_tClear");
        public EventCategory tSet = new EventCategory("Match3CellEvent_tSet");


        public Match3CellEvent()
        {
        }
    }
}
