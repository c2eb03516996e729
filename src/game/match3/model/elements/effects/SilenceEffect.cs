/*
 * Silence records false for Activate on its holder and sets a 0.3 creation duration; the rest
 * comes from EffectBase.
 */
using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Эффект тишины запрещает активацию.
    /// </summary>
    public class SilenceEffect : EffectBase
    {

        public SilenceEffect(string id, RawNode param)
            : base(id, param)
        {
            rules.Add(ActionType.Activate, false);
            CreateDuration = 0.3f;
        }
    }
}
