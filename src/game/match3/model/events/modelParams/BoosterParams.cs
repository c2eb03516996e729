/*
 * Describes a booster action: the booster, the action type, whether it is visual only, and an
 * optional start time.
 */
using System;
using assets.framework.core.events;
using Assets.game.match3.model.boosters;

namespace Assets.game.match3.model.events.modelParams
{
    class BoosterParams : IModelParams
    {
        public BoosterMatch3 BoosterMatch3 { get; private set; }
        public bool IsVisual { get; private set; }
        /// <summary>
        /// Unlike the other members, Type is a public field and can be changed after construction.
        /// </summary>
        public ActionType Type;
        public float StartTime { get; private set; }


        /// <summary>
        /// The defaults are isVisual false and startTime -1f, the latter being the value stored
        /// when no time is given.
        /// </summary>
        public BoosterParams(BoosterMatch3 boosterMatch3, ActionType type,
            bool isVisual = false, float startTime=-1f)
        {
            IsVisual = isVisual;
            Type = type;
            BoosterMatch3 = boosterMatch3;
            StartTime = startTime;
        }
    }
}
