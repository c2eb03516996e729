/*
 * Hits one chosen cell with damage once per game step for the booster's lifetime. ActivateBooster
 * remembers the cell, and the cooldown base then sets the step count and registers the booster.
 * Each ProcessStep calls SetState(true), which raises an activate event, damages through
 * BuildingElementBase.DamageBuilding and activates the cell's element. When the count runs out,
 * SetState(false) raises the destroy event. ProcessIteration is overridden to do nothing, so hits
 * happen only on steps.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    internal class PeriodicDamageBooster : StateOnCooldownBooster
    {
        private Match3Cell _targetCell;

        public PeriodicDamageBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) {

            // Damage per hit comes from the "damage" entry, defaulting to 1.
            Damage = descrNode.GetInt("damage", 1);
        }

        public int Damage { get; protected set; }

        protected override void ActivateBooster(List<int> cells)
        {
            _targetCell = Map[cells[0]];

            base.ActivateBooster(cells);
        }

        protected override void SetState(bool state) {
           
            if (state) {
                // An empty target skips this hit, but the base still counts the step.
                if (!Map.NotEmpty(_targetCell)) {
                    return;
                }

                // Timing for the hit: buildings use the cell's start time, while other elements
                // first push their own start time back by 0.5 (2.0 becomes 2.5) and use that.
                float indexTime; 
                if (_targetCell.Element is BuildingElementBase) {
                    indexTime = _targetCell.StartTime;
                }
                else {
                    _targetCell.Element.StartTime += 0.5f;
                    indexTime = _targetCell.Element.StartTime;
                }

                Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterActivate, true, -1), null);
                BuildingElementBase.DamageBuilding(Map, _targetCell.Id, Damage, indexTime);
                _targetCell.ActivateElement();

                // Moves the cell's start time on by one after each hit, so later hits on the same
                // cell get later times.
                _targetCell.StartTime += 1;
            }
            else {
                Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterDestroy, true, -1), null);
            }
        }

        /// <summary>
        /// Left empty so the base's per-iteration SetState(true) never fires; damage lands only in
        /// ProcessStep.
        /// </summary>
        public override void ProcessIteration() {
        }
    }
}
