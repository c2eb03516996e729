/*
 * A building that pays out once, when its hit points run out. Process returns until Hp is 0 or
 * lower, then turns off the rules that let it be damaged, destroyed or activated and raises a
 * single activate event.
 */
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.events;

using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class BonusChest : Building
    {
        public BonusChest(string id,
                             RawNode rawNode,
                             ElementEvent elementEvent,
                             RawNode param,
                             Match3Map map,
                             Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.oUseBonusChest;
            CreateDuration = 0.3f;
        }

        /// <summary>
        /// Set on the first payout so later Process calls return early even though Hp stays at
        /// zero.
        /// </summary>
        private bool _isActive = false;

        protected override void Process()
        {
            if (Hp > 0 || _isActive) return;
            _isActive = true;

            // Turning these rules off stops the emptied chest from being hit or triggered again.
            AddBaseRule(ActionType.Damage, false);
            AddBaseRule(ActionType.Destroy, false);
            AddBaseRule(ActionType.GetDamage, false);
            AddBaseRule(ActionType.Activate, false);
            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Activate, ActionType.None), null);
        }
    }
}
