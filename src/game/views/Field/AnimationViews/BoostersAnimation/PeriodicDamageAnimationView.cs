/*
 * Runs the periodic-damage booster on the field. Init checks that the booster can activate on the
 * target cells and registers this view in the field's booster table, or stops at once. Animate
 * spawns a crosshair effect, then 0.3 s later a totem effect, and signals OnFinishing; the
 * crosshair is stopped 1.7 s after that. Each call to Active spawns a pooled damage splash that
 * goes back to the pool when it calls destroy, and OnStopped stops the totem effect together with
 * this view.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class PeriodicDamageAnimationView : BoosterAnimationView
    {
        /// <summary>
        /// Holds the totem effect created in Animate; it is null until then, which OnStopped checks
        /// before stopping it.
        /// </summary>
        private BoosterAnimationView _fxBoosterTotem;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            // Only an activatable booster is added to the table; otherwise the view stops without
            // being registered.
            if (_booster.CheckActivate(_targetCells))
            {
                _fieldView.Boosters.Add(_booster,this);
            }
            else
            {
                Stop();
            }
        }

        protected override IEnumerator Animate()
        {
            var viewDescription = _stateManager.Views.ContentsView["fx_crosshair"];
            // The prefab is loaded through the asset manager with an empty callback and cast to
            // GameObject. The crosshair gets the same field, booster and target cells as this
            // view.
            var viewPrefab = AssetLib.AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source, typeof(GameObject), delegate(Object sender) { }) as GameObject;
            var fxCrosshair = NGUITools.AddChild(_fieldView.ElementsRoot, viewPrefab).GetComponent<BoosterAnimationView>();
            fxCrosshair.Init(_stateManager, new Dictionary<string, object>
            {
                {"field_view", _fieldView}, {"booster_match3", _booster}, {"target_cells", _targetCells}
            });
            fxCrosshair.Play();

            yield return new WaitForSeconds(0.3f);

            viewDescription = _stateManager.Views.ContentsView["fx_booster_totem"];
            viewPrefab = AssetLib.AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source, typeof(GameObject), delegate(Object sender) { }) as GameObject;
            _fxBoosterTotem = NGUITools.AddChild(_fieldView.ElementsRoot, viewPrefab).GetComponent<BoosterAnimationView>();
            _fxBoosterTotem.Init(_stateManager, new Dictionary<string, object>
            {
                {"field_view", _fieldView}, {"booster_match3", _booster}, {"target_cells", _targetCells}
            });
            _fxBoosterTotem.Play();

            // OnFinishing is signalled once the totem effect has started, 0.3 s after Animate
            // began, while the crosshair keeps playing.
            OnFinishing();

            yield return new WaitForSeconds(1.7f);
            fxCrosshair.Stop();
        }

        public override void Active()
        {
            PlaySound();
            // Splashes come from the field's pool instead of being instantiated, and each one is
            // handed back in DamageOnFinished.
            var fxDamageSplash = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, "fx_point_damage");
            var damageSplashView = fxDamageSplash.GetComponent<BoosterAnimationView>();

            damageSplashView.Init(_stateManager, new Dictionary<string, object>
            {
                {"field_view", _fieldView}, {"booster_match3", _booster}, {"target_cells", _targetCells}
            });
            damageSplashView.OnCallDestroy += DamageOnFinished;
            
            damageSplashView.Play();
        }

        private void DamageOnFinished(AnimationView sender)
        {
            // The handler unsubscribes first, so a pooled object reused later does not call it
            // again.
            sender.OnCallDestroy -= DamageOnFinished;
            _fieldView.Pool.MoveToPool(sender.gameObject);
        }

        protected override void OnStopped()
        {
            if (_fxBoosterTotem != null)
                _fxBoosterTotem.Stop();
            DoDestroy();
        }
    }
}
