/*
 * Fills the progress sprite from 0 toward 1 over the given seconds, then destroys its own object
 * one frame after the time runs out; if the time is zero or negative, the loop is skipped.
 */
using System.Collections;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Builder
{
    public class UiBuildingViewRecoveringBar : MonoBehaviour
    {
        public UISpriteProgress FilledSprite;

        public void StartAnimation(float time)
        {
            StartCoroutine(AnimationCoroutine(time));
        }

        private IEnumerator AnimationCoroutine(float time)
        {
            var currentTime = time;
            while (currentTime > 0)
            {
                // Example: time 10 with 7 left gives 0.3; the value approaches 1 but is not set to
                // exactly 1 in the loop.
                float currAmount = 1 - (currentTime/time);
                FilledSprite.Progress = currAmount;
                yield return new WaitForEndOfFrame();
                currentTime -= Time.deltaTime;
            }

            yield return new WaitForEndOfFrame();
            Destroy(gameObject);

            yield break;
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
