/*
 * Plays a single particle system until it stops playing, then stops the system, hides it and stops
 * the animation. Init hides the particles and moves the view to its parent's origin unless the
 * "not_reset_position" parameter is true, in which case the caller's position is kept.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
    public class ParticleAnimationView : AnimationView
    {
        public ParticleSystem Particles;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            Particles.gameObject.SetActive(false);
            if (!GetParam<bool>("not_reset_position"))
            {
                transform.localPosition = Vector3.zero;
            }

            
        }

        protected override IEnumerator Animate()
        {
            
            Particles.gameObject.SetActive(true);
            Particles.Play();
            // Polled once per physics step. A looping system keeps isPlaying true, so this loop
            // does not end by itself for such a system.
            while (Particles.isPlaying)
            {
                yield return new WaitForFixedUpdate();
            }            
            Particles.Stop();
            Particles.gameObject.SetActive(false);
            Stop();
        }
    }
}
