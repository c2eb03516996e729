/*
 * Runs a list of particle systems together and ends once none of them is playing. Init moves the
 * view to the origin and hides every system; Animate activates and plays them all, then polls.
 * OnStopped stops each system with its children, including when the animation is stopped from
 * outside before the systems finish.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
    public class ParticlesAnimationView : AnimationView
    {
        public List<ParticleSystem> ParticleList;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters = null)
        {
            base.Init(stateManager, parameters);

            transform.localPosition = Vector3.zero;

            foreach (var partSystem in ParticleList)
            {
                partSystem.gameObject.SetActive(false);
            }
        }

        protected override IEnumerator Animate()
        {
            foreach (var partSystem in ParticleList)
            {
                partSystem.gameObject.SetActive(true);
                partSystem.Play();
            }

            var needToWait = true;
            while (needToWait)
            {
                // The wait comes first so freshly started systems get a physics step before being
                // checked. Any system still playing keeps the loop going, and an empty list ends
                // it after one step.
                yield return new WaitForFixedUpdate();
                needToWait = false;

                foreach (var partSystem in ParticleList)
                {
                    if (partSystem.isPlaying)
                    {
                        needToWait = true;
                    }
                }
            }

            Stop();
        }

        protected override void OnStopped()
        {
            foreach (var partSystem in ParticleList)
            {
                // Stop(true) also stops child systems; the objects stay active.
                partSystem.Stop(true);
            }
        }
    }
}
