/*
 * Shows a "+N" banner for a booster that adds moves or seconds, filling two labels in Init from
 * the booster's amount and a plural-form localization key. Animate waits three frames, fires the
 * animator's Start trigger and, after 0.5 s, lets Update accept a touch. A touch fires End and
 * starts FinisAnimation, which calls OnFinishing 0.8 s later. Animate itself calls Stop 3.5 s
 * after Start, and OnStopped destroys the view.
 */
using System.Collections;
using Assets.game.match3.model.boosters;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class AddTurnBoosterAnimationView : BoosterAnimationView
    {

        public UILabel Turn;
        public UILabel TurnCount;

        private bool _skip;
        private bool _skippable;

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // A booster that is neither AddMovesBooster nor AddTimeBooster leaves both labels
            // unchanged.
            AddMovesBooster moveBooster = _booster as AddMovesBooster;

            if (moveBooster == null)
            {
                AddTimeBooster timeBooster = _booster as AddTimeBooster;
                if (timeBooster != null)
                {
                    Turn.text = Localization.Get("ui-seconds_" + GetFormLocalization(timeBooster.Amount));
                    TurnCount.text = "+" + timeBooster.Amount;
                }
            }
            else
            {
                Turn.text = Localization.Get("ui-moves_" + GetFormLocalization(moveBooster.Amount));
                TurnCount.text = "+" + moveBooster.Amount;
            }
        }

        protected override IEnumerator Animate()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            _animator.SetTrigger("Start");
            PlaySound();
            yield return new WaitForSeconds(0.5f);
            _skippable = true;

            yield return new WaitForSeconds(3f);

            Stop();
        }

        protected IEnumerator FinisAnimation()
        {
            yield return new WaitForSeconds(0.8f);
              OnFinishing();
        }

        /// <summary>
        /// Returns 1, 4 or 5 as the plural-form suffix of the localization key. A unit digit of 1
        /// gives 1, 2 to 4 give 4, and the rest give 5, but count/10 == 1 sends all of 10 to 19 to
        /// 5. Examples: 21 has unit 1 and dozen 2, giving 1; 23 gives 4; 13 has dozen 1, giving 5;
        /// 0 gives 5.
        /// </summary>
        public static int GetFormLocalization(int count)
        {
            int unit = count % 10;
            int dozen = (count / 10);
            if (dozen == 1)
                return 5;

            if (unit == 1)
                return 1;

            if (unit > 1 && unit < 5)
                return 4;

            return 5;
        }

        void Update()
        {
            // _skip stops a held touch from firing End again on later frames, and _skippable stays
            // false for the first 0.5 s after Start.
            if (UICamera.touchCount > 0 && !_skip && _skippable)
            {
                _animator.SetTrigger("End");
                _skip = true;
                StartCoroutine(FinisAnimation());
            }
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
