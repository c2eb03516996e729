/*
 * Wraps the ActionType carried by an effect's Destroy event; BurnEffect sends None when no
 * activator is given.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events.modelParams
{
    /// <summary>
    /// Параметры для уничтожения эффекта.
    /// </summary>
    class DestroyEffectParams : IModelParams
    {
        /// <summary>
        /// The value is fixed here and is read-only from outside.
        /// </summary>
        public DestroyEffectParams(ActionType effect)
        {
            Effect = effect;
        }

        public ActionType Effect { get; private set; }
    }
}
