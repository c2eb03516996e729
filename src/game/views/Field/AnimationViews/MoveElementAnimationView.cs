/*
 * Shows a one-shot particle burst on a field cell. Init places the view at the "cellId" cell and
 * hides the particles, Animate shows and plays them, waits their duration and then stops, and the
 * stop handler destroys the view.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews
{
    public class MoveElementAnimationView : AnimationView
    {
        public ParticleSystem Particles;
            
        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            var cellId = GetParam<int>("cellId");
            transform.localPosition = ElementView.TransformIndexToPosition(cellId);
            // Kept hidden so no particles show before Animate turns them on.
            Particles.gameObject.SetActive(false);
        }

        protected override IEnumerator Animate()
        {
            Particles.gameObject.SetActive(true);
            Particles.Play();
            // The wait uses the system's configured duration; particles still alive after that are
            // cut off when the view is destroyed.
            yield return new WaitForSeconds(Particles.duration);
            Stop();
        }

        protected override void OnStopped()
        {
            base.OnStopped();
            DoDestroy();
        }
    }
}
