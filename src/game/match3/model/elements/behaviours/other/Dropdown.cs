/*
 * An item that falls through the board and is collected when it reaches a dropdown cell. It cannot
 * be cleared, cooled down, compared, swapped or destroyed like normal pieces. It gives the cell
 * directly below as its priority cell, and Process removes it only once its cell is a dropdown
 * cell.
 */
using Assets.game.match3.model.elements.behaviours.simple;
using Assets.game.match3.model.events;

using assets.framework.core.repositories;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.events;
using System.Collections.Generic;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class Dropdown : ElementBase
    {
        public Dropdown(string id,
                           RawNode rawNode,
                           ElementEvent elementEvent,
                           RawNode param,
                           Match3Map map,
                           Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            SpriteKey = string.Format("element_{0}", Id);
            // These rules are set by index on the inherited table, not through AddBaseRule.
            BaseRules[ActionType.Clear] = false;
            BaseRules[ActionType.Cooldown] = false;
            BaseRules[ActionType.Compare] = false;
            BaseRules[ActionType.Swap] = false;
            BaseRules[ActionType.Destroy] = false;
            CurrentCategory = elementEvent.oUseDropdown;
            ActivateDuration = 1.8f;
        }

        public override List<Match3Cell> GetPriorityCells()
        {
            // The list holds the cell below, or is empty on the bottom edge, where the Down link
            // is -1.
            var targetCells = new List<Match3Cell>();
            var l = Cell.FieldLinks[(int) WindowsType.Down];
            if (l != -1)
                targetCells.Add(Map[l]);

            return targetCells;
        }

        protected override void Process()
        {
            // Away from a dropdown cell Process does nothing, so the item stays put.
            if (!Cell.IsDropdown) return;
            // Counts down the map's MaxDropdown by one for each item collected.
            --Map.MaxDropdown;
            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Activate, ActionType.None),
                       null);
            // Cleared after the event is raised, so handlers still see the element in its cell.
            Cell.ClearElement();
        }
    }
}
