/*
 * Provides the thunderstorm booster's hit effect. Animate does nothing, and each Active call
 * spawns a pooled point-damage splash on the booster's current target cells, which goes back to
 * the pool when it calls destroy.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class ThunderstormBoosterAnimationView : BoosterAnimationView
    {
        public override void Active()
        {
            var fxDamageSplash = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, "fx_point_damage");
            var damageSplashView = fxDamageSplash.GetComponent<BoosterAnimationView>();

            // Targets come from the booster at call time, not from this view's own target cells.
            damageSplashView.Init(_stateManager, new Dictionary<string, object>
            {
                {"field_view", _fieldView}, {"booster_match3", _booster}, {"target_cells", _booster.GetTargetCells()}
            });
            damageSplashView.OnCallDestroy += DamageOnFinished;
            
            damageSplashView.Play();
        }

        private void DamageOnFinished(AnimationView sender)
        {
            // Unsubscribing before pooling keeps the reused object from calling back here.
            sender.OnCallDestroy -= DamageOnFinished;
            _fieldView.Pool.MoveToPool(sender.gameObject);
        }


        protected override IEnumerator Animate()
        {
            yield break;
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
