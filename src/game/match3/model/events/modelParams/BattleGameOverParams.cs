/*
 * Carries the result of a finished battle: score, crushed buildings, replay string, FuuuFactor and
 * seed. Every property is set once in the constructor and is read-only from outside.
 */
using assets.framework.core.events;
using Assets.game.views.Widgets.UiPvpResourceView;

namespace Assets.game.match3.model.events.modelParams
{
    class BattleGameOverParams : IModelParams
    {
        public int Score { get; private set; }
        public string Replay { get; private set; }
        public int FuuuFactor { get; private set; }
        public int Seed { get; private set; }

        public CrushedBuildings CrushedBuildings { get; private set; }

        /// <summary>
        /// The argument order (score, crushedBuildings, replay, fuuuFactor, seed) differs from the
        /// order in which the properties are declared.
        /// </summary>
        public BattleGameOverParams(
            int score, CrushedBuildings crushedBuildings, string replay, int fuuuFactor, int seed)
        {
            Score = score;

            CrushedBuildings = crushedBuildings;

            Replay = replay;

            FuuuFactor = fuuuFactor;

            Seed = seed;
        }
    }
}
