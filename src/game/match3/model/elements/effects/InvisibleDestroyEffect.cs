using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Эффект невидимости с разрешением на уничтожения
    /// </summary>
    public class InvisibleDestroyEffect:InvisibleEffect
    {

        public InvisibleDestroyEffect(string id, RawNode param)
            : base(id, param)
        {
            _destroyAction = ActionType.Destroy;
        }
    }
}
