/*
 * Plays a single particle system from the parent's origin and stops the animation once the system
 * is no longer playing. Unlike the hiding variant, it leaves the particle object active and always
 * resets the position.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
    public class ParticleOneAnimationView : AnimationView
    {
        public ParticleSystem Particles;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            Particles.gameObject.SetActive(false);
            transform.localPosition = Vector3.zero;
        }

        protected override IEnumerator Animate()
        {
            Particles.gameObject.SetActive(true);
            Particles.Play();
            // isPlaying stays true until emission has ended and the live particles are gone; it is
            // checked once per physics step.
            while (Particles.isPlaying)
            {
                yield return new WaitForFixedUpdate();
            }
            Stop();
        }
    }
}
