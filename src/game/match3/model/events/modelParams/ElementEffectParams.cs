/*
 * Ties an element to one of its effects, a cell id and an optional action type, so that handlers
 * can check which effect an event concerns.
 */
using assets.framework.core.events;
using Assets.game.match3.model.elements;

namespace Assets.game.match3.model.events.modelParams
{
    /// <summary>
    /// Параметры для эффектов, для обеспечения корректной работы проверок типа эффекта.
    /// </summary>
    class ElementEffectParams : IModelParams
    {
        public ElementBase Element { get; private set; }
        public EffectBase Effect { get; private set; }
        /// <summary>
        /// The cell id is passed separately and is not read from the element, so it may refer to a
        /// different cell.
        /// </summary>
        public int CellId { get; private set; }
        public ActionType ActionEffect { get; private set; }

        /// <summary>
        /// actionEffect defaults to ActionType.None when the caller gives none.
        /// </summary>
        public ElementEffectParams(ElementBase element, EffectBase effect, int cellId,
            ActionType actionEffect = ActionType.None)
        {
            Element = element;
            Effect = effect;
            CellId = cellId;
            ActionEffect = actionEffect;
        }
    }
}
