/*
 * Base for boosters that stay in effect over several game steps. ActivateBooster resets the
 * counter to MaxSteps, which comes from life_count with a default of 2. It also clears IsUsed,
 * sets IsActive, registers the booster with the map and runs the no-step match cycle. ProcessStep
 * applies SetState(true) and counts down. At zero it deactivates, calls SetState(false) once and
 * marks the booster used. ProcessIteration applies SetState(true) without counting. Subclasses
 * supply SetState.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    public abstract class StateOnCooldownBooster : BoosterMatch3
    {
        public int Steps { get; protected set; }
        public int MaxSteps { get; protected set; }
        public bool IsActive;

        protected abstract void SetState(bool state);

        protected StateOnCooldownBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            MaxSteps = descrNode.GetInt("life_count", 2);
        }

        protected override void ActivateBooster(List<int> cells) {
            Steps = MaxSteps;
            IsUsed = false;
            IsActive = true;
            Map.AddBooster(this);

            Map.GameMatch3NoStep();
        }

        public override void ProcessStep()
        {
            // Inactive or used boosters are ignored. A subclass that sets IsUsed inside
            // SetState(true) still has that step counted below.
            if (!IsActive || IsUsed) {
                return;
            }
            
            SetState(true);
            // With MaxSteps 2, the first step leaves 1, and the second reaches 0 and ends the
            // booster.
            Steps -= 1;

            if (Steps <= 0) {
                IsActive = false;
                SetState(false);
                IsUsed = true;
            }          
        }

        public override void ProcessIteration()
        {
            if (!IsActive || IsUsed) {
                return;
            }
            
            SetState(true);
        }

        /// <summary>
        /// Replaces the remaining count directly without touching IsActive or IsUsed.
        /// </summary>
        public virtual void SetSteps(int steps) {
            Steps = steps;
        }
    }
}
