/*
 * Waits 1.6 s and then stops; OnStopped runs the base stop handling first and then destroys its
 * own game object.
 */
using System.Collections;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class BoosterDelayAnimationView: AnimationView
    {
        protected override IEnumerator Animate()
        {
            yield return new WaitForSeconds(1.6f);
            Stop();
        }
        protected override void OnStopped()
        {
            base.OnStopped();
            Destroy(gameObject);
        }
    }
}
