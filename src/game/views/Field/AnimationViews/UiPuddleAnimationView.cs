/*
 * Grows a puddle sprite from a random, usually stretched start scale until each axis nears 1.1,
 * then stops.
 */
using System.Collections;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews
{
    public class UiPuddleAnimationView : AnimationView
    {
        public GameObject Root;

        protected override IEnumerator Animate()
        {
            Transform transformRoot = Root.transform;

            // The two ranges are drawn independently, so X and Y start at different sizes.
            var minScale = UnityEngine.Random.Range(0.1f, 0.4f);
            var maxScale = UnityEngine.Random.Range(0.2f, 0.6f);

            transformRoot.localScale = new Vector3(minScale, maxScale, 1f);

            // time counts seconds. Each axis gains (1.1 - start) / 100 per second, so it reaches
            // about 1.1 after 100 seconds; a start of 0.3 grows at 0.008 per second.
            float time = 100;
            float deltaMin = (1.1f - minScale) / time;
            float deltaMax = (1.1f - maxScale) / time;
            while (time > 0f)
            {
                yield return new WaitForEndOfFrame();
                var deltaTime = Time.deltaTime;
                transformRoot.localScale += new Vector3(deltaMin, deltaMax, 0f) * deltaTime;
                time -= deltaTime;
            }

            Stop();
        }
    }
}
