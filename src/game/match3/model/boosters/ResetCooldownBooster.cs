/*
 * Spends moves to trigger a booster effect without a normal turn. Activation subtracts StepsCost
 * moves, raises the activate event and then runs the map's no-step match cycle.
 */
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    internal class ResetCooldownBooster : BoosterMatch3
    {
        public ResetCooldownBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) {
            // The move cost comes from "steps_cost", defaulting to 1.
            StepsCost = descrNode.GetInt("steps_cost", 1);
        }

        public int StepsCost { get; private set; }

        protected override void ActivateBooster(List<int> cells)
        {
            // Never takes more moves than remain. For example, with 2 steps left and a cost of 3
            // it adds -2, leaving 0.
            Map.AddMoves(Map.Steps >= StepsCost ? -StepsCost : -Map.Steps);

            Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterActivate, true, -1), null);

            Map.GameMatch3NoStep();
        }
    }
}
