/*
 * Target payload for an element action: the main action type, a type for the affected cells, the
 * cell ids, a target cell, damage values and a flag to hide effects. Most members are public
 * fields and stay mutable after construction.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.match3.model.elements;

namespace Assets.game.match3.model.events.modelParams
{
    /// <summary>
    /// Elements parameters.
    /// </summary>
    class ElementTargetParams : IModelParams
    {
        public ActionType Type;
        public List<int> Cells;
        public ElementBase Element;
        public ActionType TypeForCells;
        /// <summary>
        /// Defaults to -1 when the constructor gets no target cell.
        /// </summary>
        public int TargetCellId;

        /// <summary>
        /// Damage and CritDamage are not set by the constructor, so they start at 0 until a caller
        /// assigns them.
        /// </summary>
        public int Damage;
        public int CritDamage;

        public bool HideFx;

        public ElementTargetParams(ElementBase element, ActionType type, 
            ActionType typeForCells = ActionType.None, List<int> cells = null, int targetCellId = -1, bool hideFx = false)
        {
            Type = type;
            TypeForCells = typeForCells;
            TargetCellId = targetCellId;
            Element = element;
            // The list is always a new one. Given cells are copied in; with null it holds only the
            // element's cell id, so Element and its Cell must be non-null in that case.
            Cells = new List<int>();
            HideFx = hideFx;
            if (cells != null)
                Cells.AddRange(cells);
            else
                Cells.Add(Element.Cell.Id);
        }
    }
}
