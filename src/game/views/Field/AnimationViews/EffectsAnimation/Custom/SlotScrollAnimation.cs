/*
 * After Delay, scrolls a UIScrollView by 14 item sizes in total over Time seconds. AnimationCurve
 * shapes the progress, and the view is moved by the difference between successive samples, so the
 * moves add up to the curve's value. IsPlaing is true from Play until the loop ends.
 */
using UnityEngine;
using System.Collections;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class SlotScrollAnimation : MonoBehaviour
    {
        private const float TimeStep = 0.01f;
        public float ItemSize;
        public float Delay;
        public UIScrollView ScrollView;
        public float Time = 2;
        public AnimationCurve AnimationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public bool IsPlaing = true;

        [ContextMenu("Play")]
        public void Play()
        {
            IsPlaing = true;
            StartCoroutine(Animate());
        }

        private IEnumerator Animate()
        {
            yield return new WaitForSeconds(Delay);
            // The total distance is fixed at 14 items; for example, an ItemSize of 100 scrolls
            // 1400 units.
            var deltaMax = ItemSize * 14;
            var oldDelta = 0f;
            // Starts five steps in, so with a Time of 2 the first sample is at progress 0.03, and
            // the first move jumps straight to that point from oldDelta 0.
            var counter = TimeStep * 5;
            while (counter <= Time)
            {
                counter += TimeStep;
                var delta = deltaMax * AnimationCurve.Evaluate(counter / Time);
                // Only the change since the last step is applied, so each step adds to the earlier
                // moves instead of replacing them.
                ScrollView.MoveRelative(new Vector3(0, -(delta - oldDelta)));
                oldDelta = delta;
                yield return new WaitForSeconds(TimeStep);
            }

            IsPlaing = false;
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
