/*
 * Moves its own local position along a quadratic curve from From, bowed by Point, to To over
 * Duration after Delay, with Curve remapping the progress. It then snaps to To, waits one more
 * step and raises OnAnimated. The static helpers are also used by other effects to bend particle
 * paths.
 */
using UnityEngine;
using System.Collections;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class SplineAnimation : MonoBehaviour
    {
        public Vector2 From;
        public Vector2 Point;
        public Vector2 To;

        public AnimationCurve Curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        public float Duration;
        public float Delay;

        public delegate void AnimationEnd(SplineAnimation sender);
        public event AnimationEnd OnAnimated;

        [ContextMenu("Play")]
        public void Play()
        {
            StartCoroutine(Animation());
        }

        private IEnumerator Animation()
        {
            // A Duration of zero or less gives no movement and no OnAnimated.
            if (Duration <= 0)
                yield break;
            yield return new WaitForSeconds(Delay);
            var counter = 0f;
            // The step is 40% of the frame time at start and is added per loop whatever the real
            // wait was. Example: a 0.016 s frame gives 0.0064 per step, about 47 steps for a
            // Duration of 0.3, and each step waits at least one frame.
            var dt = Time.deltaTime * 0.4f;
            do
            {
                counter += dt;
                transform.localPosition = SquareSplineDraw2D(From, Point, To, Curve.Evaluate(counter / Duration));
                yield return new WaitForSeconds(dt);
            } while (counter < Duration);
            // Snaps exactly to To, since the last curve sample may stop short of or pass the end.
            transform.localPosition = To;
            yield return new WaitForSeconds(dt);

            if (OnAnimated != null)
            {
                OnAnimated(this);
            }
        }

        /// <summary>
        /// Computes (1−t)²·start + 2t(1−t)·first + t²·finish. t = 0 gives start, t = 1 gives
        /// finish, and t = 0.5 gives 0.25·start + 0.5·first + 0.25·finish. The Vector2 result
        /// becomes a Vector3 with z = 0.
        /// </summary>
        public static Vector3 SquareSplineDraw2D(Vector2 start, Vector2 first, Vector2 finish, float time)
        {
            var interTime = 1 - time;
            Vector2 p2 = interTime * interTime * start + 2f * time * interTime * first + time * time * finish;
            return p2;
        }

        public static Vector3 LineMiddle(Vector3 start, Vector3 finish)
        {
            return (start + finish)/2;
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
