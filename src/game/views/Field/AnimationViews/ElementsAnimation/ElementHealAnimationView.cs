/*
 * Plays the "FX_Heal" clip over an element for a fixed 1.2 seconds and then destroys itself. Init
 * places the view at the element's position, shifted 140 units per model Center[0]. It raises
 * every child renderer's sortingOrder by (int)(200*row) for the row the view now sits in.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;
using Object = System.Object;

namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    public class ElementHealAnimationView : ElementAnimationView
    {
        #region Overrides of AnimationView

        public override void Init(StateManager stateManager, Dictionary<string, Object> parameters)
        {
            base.Init(stateManager, parameters);
            

            var posOffset = new UnityEngine.Vector3(140*_model.Center[0], 0);
            transform.localPosition = _elementView.transform.localPosition + posOffset;

            var childRenderers = GetComponentsInChildren<Renderer>(true);
            var rowPos = ElementView.GetRowPosition(transform.localPosition);
            // For example, a row value of 2.5 gives a shift of 500; the cast truncates toward
            // zero. The shift is added to each renderer's existing order.
            var shift = (int)(200*rowPos);
            foreach (var renderer in childRenderers)
                renderer.sortingOrder += shift;
        }

        protected override IEnumerator Animate()
        {
            if (_animation != null)
                _animation.Play("FX_Heal");
            // The wait and Stop run even when there is no Animation component.
            yield return new WaitForSeconds(1.2f);
            Stop();
        }

        protected override void OnStopped()
        {
            base.OnStopped();
            DoDestroy();
        }

        #endregion
    }
}
