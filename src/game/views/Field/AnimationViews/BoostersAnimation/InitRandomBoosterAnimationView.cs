/*
 * Shows a booster intro with two booster icons, a current one and an old one. Init parks the view
 * at local y -10000 and looks up the booster's view data. SetCustomParam fills each icon pair from
 * the id passed for it, and Animate later brings the view on-screen and starts the animator.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model.boosters;
using Assets.game.modelsView.content;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class InitRandomBoosterAnimationView  :  InitBoosterAnimationView
    {
        /// <summary>
        /// Icon and IconBack show the booster named by "booster_id"; IconOld and IconBackOld show
        /// the one named by "booster_id_old".
        /// </summary>
        public UISprite Icon;
        public UISprite IconBack;
        public UISprite IconOld;
        public UISprite IconBackOld;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            transform.localPosition = new Vector3(0f, -10000f, 0f);
            var booster = GetParam<BoosterMatch3>("booster_match3");
            _boosterView = _stateManager.Views.Match3View.BoosterMatch3View[booster.Id];
        }

        public override void SetCustomParam(Dictionary<string, object> param)
        {
            base.SetCustomParam(param);
            // Each key is optional, and a missing key leaves that icon pair as set in the prefab.
            // The lookup goes from the id to its BoosterMatch3View, then to that view's Icon
            // content entry for the sprite and its Fon entry in BoosterColorView for the tint.
            if (param.ContainsKey("booster_id"))
            {
                string idBooster = (string)param["booster_id"];
                BoosterMatch3View boosterView = _stateManager.Views.Match3View.BoosterMatch3View[idBooster];
                ContentView contentView = _stateManager.Views.ContentsView[boosterView.Icon];
                Icon.spriteName = contentView.Sprite;
                BoosterColorView colorView = _stateManager.Views.Match3View.BoosterColorView[boosterView.Fon];
                // The back sprite is the shared "booster_back" content for every booster; only its
                // color differs, taken from the booster's Fon color.
                ContentView contentBack = _stateManager.Views.ContentsView["booster_back"];
                IconBack.spriteName = contentBack.Sprite;
                IconBack.color = colorView.Color;
            }
            if (param.ContainsKey("booster_id_old"))
            {
                string idOldBooster = (string)param["booster_id_old"];
                BoosterMatch3View boosterView = _stateManager.Views.Match3View.BoosterMatch3View[idOldBooster];
                ContentView contentView = _stateManager.Views.ContentsView[boosterView.Icon];
                IconOld.spriteName = contentView.Sprite;
                BoosterColorView colorView = _stateManager.Views.Match3View.BoosterColorView[boosterView.Fon];
                ContentView contentBack = _stateManager.Views.ContentsView["booster_back"];
                IconBackOld.spriteName = contentBack.Sprite;
                IconBackOld.color = colorView.Color;
            }
        }

       
        protected override IEnumerator Animate()
        {
            // Four end-of-frame waits pass with the view off-screen before its world y is set to 0
            // and the start trigger fires.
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
