/*
 * A base invisibility effect. It records false for GetDamage and Destroy, and
 * InvisibleDestroyEffect derives from it, keeping the same rules.
 */
using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Невидимость для строчки не мешает
    /// </summary>
    public class InvisibleEffect : EffectBase
    {
        public InvisibleEffect(string id, RawNode param)
            : base(id, param)
        {
            rules.Add(ActionType.GetDamage, false);
            rules.Add(ActionType.Destroy, false);
        }
    }
}
