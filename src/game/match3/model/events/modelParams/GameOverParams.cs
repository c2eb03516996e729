/*
 * Carries whether a game ended in victory, fixed when the object is constructed.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events.modelParams
{
    class GameOverParams : IModelParams
    {
        public bool IsVictory { get; private set; }

        public GameOverParams(bool isVictory)
        {
            IsVictory = isVictory; 
        }
    }
}
