/*
 * Hides a panel and two arrow sprites when initialised, then reveals them and fills the front
 * arrow from empty to full in small timed steps before stopping itself. Stopping hides all three
 * again, so the arrow is only visible while the fill runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.game.stateManager;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
    public class ArrowUpAnimationView : AnimationView
    {
        public UISprite ArrowSprite;
        public UISprite ArrowBackSprite;
        public UIPanel Panel;

        private Material _material;
        private float _dTimeAnimation = 0.01f;
        private float _time = 0.18f;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            // Hidden from Init until Animate starts, so nothing shows before the animation plays.
            Panel.enabled = false;
            ArrowSprite.enabled = false;
            ArrowBackSprite.enabled = false;
        }

        protected override IEnumerator Animate()
        {
            Panel.enabled = true;
            ArrowSprite.enabled = true;
            ArrowBackSprite.enabled = true;
            var filledProgress = 0f;
            do
            {
                // Each step adds 0.01 / 0.18 ≈ 0.056 to the fill, so it reaches 1 after roughly 18
                // steps, about 0.18 s or longer because each wait lasts at least one frame.
                filledProgress = filledProgress + _dTimeAnimation / _time;
                ArrowSprite.fillAmount = filledProgress;
                yield return new WaitForSeconds(_dTimeAnimation);
            } while (filledProgress < 1);

            // Stop is reached only after the fill is complete, and it runs OnStopped, which hides
            // the sprites again.
            Stop();
        }

        protected override void OnStopped()
        {
            base.OnStopped();

            Panel.enabled = false;
            ArrowSprite.enabled = false;
            ArrowBackSprite.enabled = false;
        }
    }
}
