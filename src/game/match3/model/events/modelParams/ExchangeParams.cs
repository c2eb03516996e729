/*
 * Describes an exchange between two cells by their ids, with an integer type and an optional
 * interaction id that defaults to an empty string.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events.modelParams
{
    class ExchangeParams : IModelParams
    {
        /// <summary>
        /// Type is a plain int, not an ActionType like in the other payloads.
        /// </summary>
        public int Type { get; private set; }
        public string InteractionId { get; private set; }
        public int Cell1 { get; private set; }
        public int Cell2 { get; private set; }

        public ExchangeParams(int type, int cell1, int cell2, string interactionId = "")
        {
            Type = type;
            Cell1 = cell1;
            Cell2 = cell2;
            InteractionId = interactionId;
        }
    }
}
