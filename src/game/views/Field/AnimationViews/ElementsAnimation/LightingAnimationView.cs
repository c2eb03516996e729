/*
 * Reveals and plays a particle system at the element's position, then stops after a fixed 0.45 s.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class LightingAnimationView : ElementAnimationView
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
            // The stop time is fixed and does not depend on how long the particles last.
            yield return new WaitForSeconds(0.45f);
            Stop();
        }
    }
}
