/*
 * A crater that sits on the board for a set number of cooldown steps and then removes itself. All
 * actions except Cooldown are turned off, so ProcessCooldown is its only way off the board.
 */
using Assets.game.match3.model.elements.behaviours.simple;
using Assets.game.match3.model.events;
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class MortarCrater : ElementBase
    {
        /// <summary>
        /// Number of cooldown calls before removal, read from "cooldown_steps" with a default of 5.
        /// </summary>
        protected readonly int CooldownSteps;

        public MortarCrater(string id,
                          RawNode rawNode,
                          ElementEvent elementEvent,
                          RawNode param,
                          Match3Map map,
                          Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            CooldownSteps = rawNode.GetInt("cooldown_steps", 5);

            CurrentCategory = _elementEvent.oUseElement;
            AddBaseRule(ActionType.Destroy, false);
            AddBaseRule(ActionType.Damage, false);
            AddBaseRule(ActionType.Activate, false);
            AddBaseRule(ActionType.Move, false);
            AddBaseRule(ActionType.GetDamage, false);
            AddBaseRule(ActionType.Compare, false);
            CanCompare = false;
            AddBaseRule(ActionType.Switch, false);
            AddBaseRule(ActionType.Swap, false);
            AddBaseRule(ActionType.Cooldown, true);

            SpriteKey = string.Format("element_{0}", Id);
            DestroyDuration = 0.2f;
        }

        /// <summary>
        /// Counts cooldown calls; it never resets, because the element is cleared when the count is
        /// reached.
        /// </summary>
        private int _cooldownCounter;

        protected override void Process()
        {
        }

        /// <summary>
        /// With CooldownSteps at 5, calls one to four return false, and the fifth raises a destroy
        /// event, clears the cell and returns true. A value of 0 or 1 removes the crater on its
        /// first call.
        /// </summary>
        public override bool ProcessCooldown()
        {
            ++_cooldownCounter;

            if (_cooldownCounter < CooldownSteps) return false;

            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Destroy, ActionType.Destroy));
            Cell.ClearElement(visually: true);
            return true;
        }
    }
}
