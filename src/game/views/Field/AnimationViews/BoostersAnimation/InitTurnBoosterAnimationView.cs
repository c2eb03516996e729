/*
 * Shows the extra-moves or extra-time booster. Init writes the bonus amount and a unit word into
 * two labels, picking the localization key with GetFormLocalization, and parks the view at local y
 * -10000. Animate brings the view on-screen after four frames and fires the start trigger. When
 * the parameters had a "ui" key, it also stops itself two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model.boosters;
using Assets.game.stateManager;
using UnityEngine;
using boosters = Assets.game.match3.model.boosters;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class InitTurnBoosterAnimationView :  InitBoosterAnimationView
    {
        public UILabel Turn;
        public UILabel TurnCount;
        /// <summary>
        /// Set from the presence of a "ui" parameter, whatever its value; only then does Animate
        /// stop the view on its own.
        /// </summary>
        private bool _isUi = false;
        
        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            transform.localPosition = new Vector3(0f, -10000f, 0f);
            _isUi = Parameters.ContainsKey("ui");
            var booster = GetParam<BoosterMatch3>("booster_match3");
            var addMovesBooster = booster as AddMovesBooster;
            if (addMovesBooster != null)
            {
                Turn.text = Localization.Get("ui-moves_" + GetFormLocalization(addMovesBooster.Amount));
                TurnCount.text = "+" + addMovesBooster.Amount;
            }
            else
            {
                var addTimeModeBooster = booster as boosters.AddTimeBooster;
                if (addTimeModeBooster != null)
                {
                    Turn.text = Localization.Get("ui-seconds_" + GetFormLocalization(addTimeModeBooster.Amount));
                    TurnCount.text = "+" + addTimeModeBooster.Amount;
                }
            }
           
            _boosterView = _stateManager.Views.Match3View.BoosterMatch3View[booster.Id];
        }

        /// <summary>
        /// Maps a count to the suffix 1, 4 or 5 of the "ui-moves_" and "ui-seconds_" keys. Traced:
        /// 1 gives 1, 3 gives 4, 5 gives 5, 0 gives 5, 11 has count/10 equal to 1 and gives 5, and
        /// 21 ends in 1 and gives 1.
        /// </summary>
        public static int GetFormLocalization(int count)
        {
            var mod10 =
                count % 10;
            var mod100 =
                count / 10;

            if (mod100 == 1)
                return 5;
            if (mod10 == 1)
                return 1;
            if (mod10 > 1 && mod10 < 5)
                return 4;
            return 5;
        }
       
        protected override IEnumerator Animate()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            var spritePosition = transform.position;
            spritePosition.y = 0;
            transform.position = spritePosition;

            _animator.SetTrigger(StartTrigger);
            // In UI use the view stops itself two seconds after the trigger; otherwise stopping is
            // left to the caller.
            if (_isUi)
            {
                yield return  new WaitForSeconds(2);
                Stop();
            }
        }
    }
}
