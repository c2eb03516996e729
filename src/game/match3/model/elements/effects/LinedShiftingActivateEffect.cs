/*
 * Delays a line activation by a set number of iterations, then hands off to the cell. While it
 * waits, it records false for damage, destruction, activation, movement and comparison of its
 * holder.
 */
using Facebook.Unity;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.effects
{
    public class LinedShiftingActivateEffect : EffectBase
    {
        /// <summary>
        /// With the default 0, the first OnIteration call fires. With 2, the counter reaches 3 on
        /// the third call and fires then.
        /// </summary>
        public int TargetIteration;
        private int _counter;

        public LinedShiftingActivateEffect(string id, RawNode param) : base(id, param)
        {
            TargetIteration = 0;
            _counter = 0;
            rules.Add(ActionType.GetDamage, false);
            rules.Add(ActionType.Destroy, false);
            rules.Add(ActionType.Activate, false);
            rules.Add(ActionType.Move, false);
            rules.Add(ActionType.Compare, false);
        }

        protected override void OnIteration()
        {
            _counter++;
            if (_counter > TargetIteration)
            {
                // The element's start time is copied to the cell before the effect is cleared and
                // the cell activates its element with no activator.
                SelfElement.Cell.StartTime = SelfElement.StartTime;
                SelfElement.ClearEffect();
                SelfElement.Cell.ActivateElement(null);
            }
        }
    }
}
