/*
 * Mutable map settings with no constructor: time limit, move cost and a GameOwer flag.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events.modelParams
{
    public class Match3MapParams : IModelParams
    {
        public int TimeLimit { get; set; }

        public int MoveCost { get; set; }

        public bool GameOwer { get; set; }

    }
}
