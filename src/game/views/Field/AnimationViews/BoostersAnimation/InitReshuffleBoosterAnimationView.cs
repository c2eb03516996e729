/*
 * Shows the reshuffle booster intro. Init parks the view at local y -10000 and fetches the
 * booster's view data, and Animate, after four end-of-frame waits, sets the world y to 0 and fires
 * the start trigger.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model.boosters;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class InitReshuffleBoosterAnimationView  :  InitBoosterAnimationView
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
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Only the world y changes; x and z stay as they were after Init.
            var spritePosition = transform.position;
            spritePosition.y = 0;
            transform.position = spritePosition;

            _animator.SetTrigger(StartTrigger);
        }
    }
}
