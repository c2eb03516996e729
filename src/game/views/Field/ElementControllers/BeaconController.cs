/*
 * Moves a beacon from one position to another over 0.3 s with a TweenPosition, reusing the
 * component if one already exists. It then raises all child renderers' sorting order based on the
 * target row.
 */
using UnityEngine;

namespace Assets.game.views.Field.ElementControllers
{
    public class BeaconController : MonoBehaviour 
    {
        private Renderer[] _renderers;

        public void Init(Vector3 from, Vector3 to)
        {
            TweenPosition tweenPosition = GetComponent<TweenPosition>();
            if (tweenPosition == null)
            {
                tweenPosition = gameObject.AddComponent<TweenPosition>();
            }

            tweenPosition.from = from;
            tweenPosition.to = to;
            tweenPosition.duration = 0.3f;
            tweenPosition.ResetToBeginning();
            tweenPosition.PlayForward();

            _renderers = GetComponentsInChildren<Renderer>(true);
            float toRowPos = ElementView.GetRowPosition(to);
            // Orders by the destination row. For example, a row position of 1.5 gives 200 * 1.5 +
            // 2500 = 2800.
            ChangeSortingOrder((int)(200f * toRowPos) + 2500);
        }

        /// <summary>
        /// Requires Init to have filled _renderers. The value is added, so repeated calls
        /// accumulate.
        /// </summary>
        public void ChangeSortingOrder(int order)
        {
            foreach (Renderer renderer in _renderers)
            {
                renderer.sortingLayerName = "Element";
                renderer.sortingOrder += order;
            }
        }
    }
}
