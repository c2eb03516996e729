/*
 * Fires the "Rain" trigger on the animator and destroys the view when it is stopped.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;

    public class RainAnimationView : ElementAnimationView
    {

        protected override IEnumerator Animate()
        {
            // Animate ends right after setting the trigger; Stop is not called here.
            _animator.SetTrigger("Rain");
            yield break;
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
