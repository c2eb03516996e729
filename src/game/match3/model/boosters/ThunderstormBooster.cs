/*
 * Storm booster that starts itself when constructed and strikes random board cells. The
 * constructor fixes MaxSteps at 10, reads Damage and calls Activate with no cells. ActivateBooster
 * registers the booster and raises a create event, and it does not run the match cycle.
 * ProcessStep adds one to Steps before the base subtracts one, so the count stays at MaxSteps and
 * the storm never ends through steps. SetState(true) strikes only on a random draw of 250 or less,
 * and SetState(false) does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    public class ThunderstormBooster : StateOnCooldownBooster
    {
        private Match3Cell _targetCell;

        public ThunderstormBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user) {
            // Overrides the life_count value read by the base constructor.
            MaxSteps = 10;
            Damage = descrNode.GetInt("damage", 1);
            Activate(new List<int>());
        }

        public int Damage { get; protected set; }

        protected override void ActivateBooster(List<int> cells) {
            Steps = MaxSteps;
            IsUsed = false;
            IsActive = true;
            Map.AddBooster(this);
            // Creation is announced here, unlike the base activation, which runs the match cycle
            // instead.
            Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterCreate, true, 0), null);
        }

        protected override void SetState(bool state) {
            if (state) {
                // Most steps pass without a strike; one happens only when FromRange(1000, 0)
                // returns 250 or less.
                if (Map.FrameworkRandom.FromRange(1000, 0) > 250) {
                    return;
                }
                // The struck cell is picked by a random index from FromRange over the map's cell
                // count.
                _targetCell = Map[Map.FrameworkRandom.FromRange(Map.Count())];

                Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterActivate, true, -1), null);

                if (Map.NotEmpty(_targetCell)) {
                    float indexTime;
                    // Same timing rule as the periodic damage booster: buildings use the cell's
                    // start time, while other elements add 0.5 to their own start time and use
                    // that.
                    if (_targetCell.Element is BuildingElementBase) {
                        indexTime = _targetCell.StartTime;
                    }
                    else {
                        _targetCell.Element.StartTime += 0.5f;
                        indexTime = _targetCell.Element.StartTime;
                    }

                    BuildingElementBase.DamageBuilding(Map, _targetCell.Id, Damage, indexTime);
                    _targetCell.ActivateElement();
                }

                // The cell's start time advances even when the struck cell was empty.
                _targetCell.StartTime += 1;
            }
        }

        /// <summary>
        /// Empty so strikes happen only on steps, never on iterations.
        /// </summary>
        public override void ProcessIteration() {
        }

        public override void ProcessStep() {
            // Cancels the base decrement, so Steps stays unchanged and the countdown never reaches
            // zero.
            Steps += 1;
            base.ProcessStep();
        }

        /// <summary>
        /// Reports the most recently struck cell, which is only set once a strike has occurred.
        /// </summary>
        public override List<int> GetTargetCells() {
            var cells = new List<int>();
            cells.Add(_targetCell.Id);
            return cells;
        }
    }
}
