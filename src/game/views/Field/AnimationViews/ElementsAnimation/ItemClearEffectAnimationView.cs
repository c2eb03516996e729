/*
 * Plays a particle burst at the element's position, raises finishing after 0.45 s and stops 0.3 s
 * later. Update destroys the view once both the particles and the animation have stopped.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.stateManager;
    using Assets.game.views.Field.AnimationViews.EffectsAnimation;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class ItemClearEffectAnimationView : ElementAnimationView
    {
        public ParticleSystem Particles;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // With no element view, the current position is kept.
            if (_elementView != null)
            {
                transform.localPosition = this._elementView.transform.localPosition;
            }
            Particles.gameObject.SetActive(false);
        }

        protected override IEnumerator Animate()
        {
            Particles.gameObject.SetActive(true);
            Particles.Play();
            yield return new WaitForSeconds(0.45f);
            OnFinishing();
            yield return new WaitForSeconds(0.3f);
            Stop();
        }

        private void Update()
        {
            // Destruction waits for both the particles and the view, so the particle tail can run
            // on after Stop.
            if (!Particles.isPlaying && !IsPlaying)
            {
                DoDestroy();
            }
        }
    }
}
