/*
 * Payload for placing an element in a cell. It holds the visual flag, the element, an optional
 * animation name, and cell data derived from the element itself.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.match3.model.elements;

namespace Assets.game.match3.model.events.modelParams
{
    /// <summary>
    /// Параметры для методов установки элемента.
    /// </summary>
    class SetElementParams : IModelParams
    {
        public bool Visually { get; private set; }
        public ElementBase Element { get; private set; }
        public ActionType TypeForCells;
        public List<int> Cells { get; private set; }
        public int CellId { get; private set; }
        public string AnimationEffect { get; private set; }

        /// <summary>
        /// The element and its Cell must be non-null, since the constructor reads the element's
        /// cell id twice.
        /// </summary>
        public SetElementParams(bool visually, ElementBase element,
            string animation = "")
        {
            Visually = visually;
            Element = element;
            // The cell action is always Create; Cells holds just the element's cell id, and CellId
            // repeats it. For an element in cell 7 this gives Cells [7] and CellId 7.
            TypeForCells = ActionType.Create;
            Cells = new List<int>() { Element.Cell.Id };
            CellId = Element.Cell.Id;
            // The animation name defaults to an empty string when none is given.
            AnimationEffect = animation; 
        }
    }
}
