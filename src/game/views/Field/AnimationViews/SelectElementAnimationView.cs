/*
 * Shows a selection marker on a field cell through its animator. Init places the marker at the
 * "cellId" cell, Animate fires the "In" trigger, and stopping fires "Out" and then starts a 0.2
 * second wait coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;

namespace Assets.game.views.Field.AnimationViews
{
    public class SelectElementAnimationView : AnimationView
    {
        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            var cellId = GetParam<int>("cellId");
            transform.localPosition = ElementView.TransformIndexToPosition(cellId);
        }

        protected override IEnumerator Animate()
        {
            // The animator plays the appearance; this coroutine finishes at once and does not wait
            // for it.
            _animator.SetTrigger("In");
            yield break;
        }

        protected override void OnStopped()
        {
            _animator.SetTrigger("Out");
            StartCoroutine(DelayDestroy());
        }

        private IEnumerator DelayDestroy()
        {
            yield return new UnityEngine.WaitForSeconds(0.2f);
        }
    }
}
