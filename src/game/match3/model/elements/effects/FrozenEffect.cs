/*
 * Adds no behaviour of its own: it has every rule and the ElementActivated handling of RootEffect
 * under its own type.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Заморозка мешает перемещению/активации по ячейке.
    /// </summary>
    public class FrozenEffect : RootEffect
    {
        public FrozenEffect(string id, RawNode param) : base(id, param)
        {
        }
    }
}
