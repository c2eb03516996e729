/*
 * Plays an immunity particle effect at the parent's origin. It calls OnFinishing after only 0.01 s
 * and stops 1.3 s later, and OnStopped then destroys the view. Unlike the cell-based boosters, it
 * needs no target cell to place itself.
 */
using System.Collections;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using Assets.game.views.Field.ElementControllers;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class ImmunityBoosterAnimationView : BoosterAnimationView
    {
        
        public ParticleSystem Particles;

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            transform.localPosition = Vector3.zero;
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            Particles.gameObject.SetActive(true);
            Particles.Play();
            yield return new WaitForSeconds(0.01f);
            OnFinishing();
            yield return new WaitForSeconds(1.3f);

            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
