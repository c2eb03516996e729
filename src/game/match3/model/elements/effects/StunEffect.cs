/*
 * Stun records false for Switch, Activate, Compare and Damage on its holder, matching its summary,
 * and uses a 0.2 creation duration, shorter than root or silence.
 */
using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Эффект глушит перемещение,соеденения, активацию и не наносит урон
    /// </summary>
    public class StunEffect : EffectBase
    {
        public StunEffect(string id, RawNode param)
            : base(id, param)
        {
            rules.Add(ActionType.Switch, false);
            rules.Add(ActionType.Activate, false);
            rules.Add(ActionType.Compare, false);
            rules.Add(ActionType.Damage, false);
            CreateDuration = 0.2f;
        }
    }
}
