/*
 * Wraps an interaction together with an action type and an optional start time.
 */
using assets.framework.core.events;
using Assets.game.match3.model.elements.InteractionVariants;

namespace Assets.game.match3.model.events.modelParams
{
    class InteractionParams : IModelParams
    {
        public InteractionBase Interaction { get; private set; }
        public ActionType Type;

        public float StartTime { get; private set; }

        /// <summary>
        /// startTime defaults to -1f. Type is a public field and stays writable, unlike the other
        /// two members.
        /// </summary>
        public InteractionParams(InteractionBase interaction, ActionType type, float startTime = -1f)
        {
            Interaction = interaction;
            Type = type;
            StartTime = startTime;
        }
    }
}
