using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Эффект не знает правил, принудительно убирается через метод DoDestroy.
    /// </summary>
    public class ImmunityEffect : EffectBase
    {
        public ImmunityEffect(string id, RawNode param) : base(id, param) { }
    }
}
