/*
 * Payload for clearing an element. It holds the visual flag, the effect name, the element and the
 * ids of the affected cells.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.match3.model.elements;

namespace Assets.game.match3.model.events.modelParams
{
    /// <summary>
    /// Параметры для event'ов очистки элемента.
    /// </summary>
    class ClearElementParams : IModelParams
    {
        public List<int> Cells;
        public bool Visually { get; private set; }
        public string Effect { get; private set; }
        public ElementBase Element { get; private set; }

        public ClearElementParams(bool visually, string effect, ElementBase element, int[] cells)
        {
            Visually = visually;
            Effect = effect;
            Element = element;
            // A given array is copied into a new list, so later changes to the array do not reach
            // the event. With null, the list holds only the element's own cell id, so element and
            // its Cell must then be non-null.
            if (cells != null)
                Cells = new List<int>((cells));
            else
                Cells = new List<int>() { element.Cell.Id };
        }
    }
}
