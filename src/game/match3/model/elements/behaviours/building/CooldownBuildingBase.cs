/*
 * Counts turns for buildings that act periodically. ProcessCooldown advances a counter and calls
 * OnCooldown once the counter reaches CooldownSteps, and ProcessPrepare raises a prepare event one
 * step before that. Subclasses override OnCooldown to act and call the base version to reset the
 * counter.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class CooldownBuildingBase : BuildingElementBase
    {
        protected readonly int CooldownSteps;
        protected int CooldownCounter;

        protected CooldownBuildingBase(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CooldownSteps = rawNode.GetInt("cooldown_steps", 1);
            CooldownCounter = rawNode.GetInt("cooldown_start_counter", 0);
            // Re-enables cooldown, which BuildingElementBase disabled, and enables preparing.
            BaseRules[ActionType.Preparing] = true;
            BaseRules[ActionType.Cooldown] = true;
        }

        protected virtual void OnCooldown()
        {
            CooldownCounter = 0;
        }

        public override bool ProcessCooldown()
        {
            if (!CanAction(ActionType.Activate))
            {
                return false;
            }
            CooldownCounter++;
            // Example: with 3 steps and a start counter of 0, the first two calls return false and
            // the third calls OnCooldown and returns true.
            if (CooldownCounter < CooldownSteps)
            {
                return false;
            }
            OnCooldown();
            return true;
        }

        public override void ProcessPrepare()
        {
            if (!CanAction(ActionType.Activate))
            {
                return;
            }
            // With 3 steps this fires while the counter is 2, one step before activation.
            if (CooldownCounter != CooldownSteps - 1)
            {
                return;
            }
            Event.Call(_elementEvent.onPrepare, this);
        }
    }
}
