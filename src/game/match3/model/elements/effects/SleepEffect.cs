/*
 * Sleep records false only for Switch; every other rule and behaviour comes from EffectBase.
 */
using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Запрещает перемещения ячейки
    /// </summary>
    public class SleepEffect : EffectBase
    {

        public SleepEffect(string id, RawNode param)
            : base(id, param)
        {
            rules.Add(ActionType.Switch, false);
        }
    }
}
