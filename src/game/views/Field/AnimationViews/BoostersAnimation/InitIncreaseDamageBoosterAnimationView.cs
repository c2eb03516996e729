/*
 * Shows the add-damage booster intro: Init parks the view far below the screen at local y -10000
 * and looks up the booster's view data, and Animate later moves it into place and fires the start
 * trigger.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model.boosters;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class InitIncreaseDamageBoosterAnimationView : InitBoosterAnimationView
    {
        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            transform.localPosition = new Vector3(0f, -10000f, 0f);
            var booster = GetParam<BoosterMatch3>("booster_match3");
            _boosterView = _stateManager.Views.Match3View.BoosterMatch3View[booster.Id];
        }

        protected override IEnumerator Animate()
        {
            // Four end-of-frame waits pass while the view stays off-screen; only then is its world
            // y set to 0, keeping x and z, and the animator started.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            var spritePosition = transform.position;
            spritePosition.y = 0;
            transform.position = spritePosition;

            _animator.SetTrigger(StartTrigger);
        }
    }
}
