/*
 * Plays a clear-cell effect at the booster's first target cell. Init places the view and attaches
 * an ExpansionWaveAnimationView with fixed parameters and curve. Animate starts the particles and
 * the wave together, calls OnFinishing after 1.2 s and Stop 1 s later, and OnStopped then destroys
 * the view.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using Assets.game.views.Field.AnimationViews.EffectsAnimation;
using Assets.game.views.Field.ElementControllers;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class ClearCellBoosterAnimationView : BoosterAnimationView
    {

        public ParticleSystem Particles;

        private bool _inited;

        private ExpansionWaveAnimationView _wave;

        public override void Init(StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // _inited records whether any target cell exists; without one, no position or wave is
            // set up, and Animate takes the early exit.
            _inited = _targetCells != null && _targetCells.Count > 0;
            if (_inited)
            {
                transform.localPosition = ElementView.TransformIndexToPosition(_targetCells[0]);

                _wave = gameObject.AddComponent<ExpansionWaveAnimationView>();
                _wave.Init(_stateManager, new Dictionary<string, object> { {  "field_view", _fieldView } });
                _wave.SetTarget(transform.localPosition);
                _wave.SetParams(6, 1.3f, 0.5f, 120);
                // The wave curve starts at zero, dips to -0.2 between 0.5 and 0.55, jumps to 1 at
                // 0.6 and falls back to 0 at the end.
                _wave.SetAnimationCurve(new AnimationCurve
                {
                    keys = new[]
                    {
                        new Keyframe(0f, 0f),
                        new Keyframe(0.5f, -0.2f),
                        new Keyframe(0.55f, -0.2f),
                        new Keyframe(0.6f, 1f),
                        new Keyframe(1f, 0.0f),
                    }
                });
            }
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            // Without a target, the view still calls OnFinishing before Stop, in the same order as
            // the full path, only with no delay.
            if (!_inited)
            {
                OnFinishing();
                Stop();
                yield break;
            }

            Particles.gameObject.SetActive(true);
            Particles.Play();

            _wave.Play();

            yield return new WaitForSeconds(1.2f);

            OnFinishing();

            yield return new WaitForSeconds(1f);

            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }        
    }
}
