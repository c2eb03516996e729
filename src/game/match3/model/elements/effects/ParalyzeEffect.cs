/*
 * Paralysis records false for Switch. Once the base end-of-step work reports _isChanged, it raises
 * EffectEvent.Destroy with _destroyAction, so the effect can be applied and removed within one
 * step.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Паралич.
    /// Мешает перемещению, способность налагается и снимается сразу. 
    /// </summary>
    public class ParalyzeEffect : EffectBase
    {
        public ParalyzeEffect(string id, RawNode param) : base(id, param)
        {
            rules.Add(ActionType.Switch, false);
        }

        protected override void OnEndStep()
        {
            // The base runs first because _isChanged is read after it returns.
            base.OnEndStep();
            if (_isChanged)
                Event.Call(EffectEvent.Destroy, this,
                    new DestroyEffectParams(_destroyAction));
        }
    }
}
