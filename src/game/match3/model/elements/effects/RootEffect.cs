/*
 * A root effect records false for Destroy, Move, Switch, Activate and Damage on its holder and
 * uses a 0.3 creation duration. When the holder is activated, the base handling runs and the
 * effect then destroys itself, passing itself as activator. FrozenEffect reuses all of this.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.InteractionVariants;
using assets.framework.core.models;
using Assets.game.match3.model.events.modelParams;
using Facebook.Unity;
using UnityEngine;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Эффект корня запрещает перемещения ячейки.
    /// </summary>    
    public class RootEffect : EffectBase
    {
        public RootEffect(string id, RawNode param) : base(id, param)
        {
            rules.Add(ActionType.Destroy, false);
            rules.Add(ActionType.Move, false);
            rules.Add(ActionType.Switch, false);
            rules.Add(ActionType.Activate, false);
            rules.Add(ActionType.Damage, false);
            CreateDuration = 0.3f;
        }
        public override void ElementActivated()
        {
            // Base handling comes first; only then is DoDestroy(this) called.
            base.ElementActivated();
            DoDestroy(this);
        }
    }
}
