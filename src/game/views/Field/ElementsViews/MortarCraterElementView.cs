/*
 * Fades a mortar crater out before removing it. Init makes every renderer fully opaque, and
 * entering the destroy state starts a coroutine that lowers alpha each frame and then calls
 * DoDestroy.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.stateManager;
using System.Collections;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews {
    public class MortarCraterElementView : ElementView {

        public override void Init(StateManager stateManager, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView) {
            base.Init(stateManager, map, model, initCell, fromCreater, fieldView);
            SetAlpha(1f);
        }

        protected override void SetDestroyState() {
            base.SetDestroyState();
            StartCoroutine(DestroyCrater());
        }

        IEnumerator DestroyCrater() {
            float delta = Model.DestroyDuration;
            float alpha = 1f;
            while(alpha > 0) {
                // Alpha drops linearly over DestroyDuration seconds. With 0.5 seconds at 60 frames
                // per second, each frame removes about 0.033, so the fade ends after about 30
                // frames. The clamp below stops alpha at 0 when the last step overshoots.
                float dTime = Time.deltaTime / delta;
                alpha -= dTime;
                if(alpha < 0) {
                    alpha = 0;
                }
                SetAlpha(alpha);
                yield return new WaitForEndOfFrame();
            }
            DoDestroy();
        }

        private void SetAlpha(float alpha) {
            foreach(var pair in _renderers) {
                Color color = pair.Key.material.color;
                color.a = alpha;
                pair.Key.material.color = color;
            }
        }
    }
}
