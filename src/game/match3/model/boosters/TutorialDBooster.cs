/*
 * A tutorial booster that activates itself as soon as it is built. It gets a 13-step countdown,
 * registers with the map and announces its creation through the boosterUse event. When SetState
 * receives false, it takes the first "fortress" cell on the map and deals damage equal to that
 * building's current Hp, timed to the cell's StartTime. It then activates that cell and announces
 * the activation.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.match3.model.boosters {
    public class TutorialDBooster : StateOnCooldownBooster {
        public TutorialDBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) {
            // MaxSteps must be set before Activate, because ActivateBooster copies it into Steps.
            MaxSteps = 13;
            Activate(new List<int>());
        }

        protected override void ActivateBooster(List<int> cells) {
            Steps = MaxSteps;
            IsUsed = false;
            IsActive = true;

            Map.AddBooster(this);
            Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterCreate));
        }

        protected override void SetState(bool state) {
            if (!state) {
                // Only the first fortress found is hit. With no fortress on the map, nothing is
                // damaged and no activation event is raised.
                List<Match3Cell> targets = Map.GetAllCells(cell => Map.IsTypeOf(cell, "fortress")).ToList();
                if (targets.Count > 0) {
                    Match3Cell cell = targets[0];
                    var buildCell = cell.Element as BuildingElementBase;
                    float timeToMove = cell.StartTime;
                    // The building's full current Hp is passed as the damage amount. The cell's
                    // StartTime is used as the timing for the hit.
                    BuildingElementBase.DamageBuilding(Map, cell.Id, buildCell.Hp, timeToMove);
                    cell.ActivateElement();
                    Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterActivate, true, -1));
                }
            }
        }

        /// <summary>
        /// Nothing happens per iteration; all behaviour runs through construction and SetState.
        /// </summary>
        public override void ProcessIteration() {
        }
    }
}
