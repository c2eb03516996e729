/*
 * Shows a booster icon with a pointing arrow placed to the left or right of a target, and fades
 * its two widgets in or out. Init creates one booster view object under each side's placer and
 * starts the alpha at 0. SetColor tints both backgrounds. SetPosition moves the object and shows
 * only the arrow for the requested side. SetActive runs the fade and can destroy the object when
 * the fade ends.
 */
using Assets.game.stateManager;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager.display;
using System.Collections;

namespace Assets.game.views.Boosters
{
    public class BoosterTargetArrow : UnityEngine.MonoBehaviour
    {
        public UIWidget Left;
        public UIWidget Right;
        public UnityEngine.GameObject BoosterPlacerLeft;
        public UnityEngine.GameObject BoosterPlacerRight;
        public UnityEngine.GameObject ArrowLeft;
        public UnityEngine.GameObject ArrowRight;

        private UnityEngine.Transform _cacheTransform;
        /// <summary>
        /// Shared fade level from 0 to 1. Each fade starts from the current value, so reversing a
        /// fade midway carries on from where it was.
        /// </summary>
        private float _alpha;
        private BoosterViewObject _boosterViewObjectRight;
        private BoosterViewObject _boosterViewObjectLeft;
        
        private StateManager _stateManager;




        public void Init(StateManager stateManager, BoosterMatch3View boosterView)
        {
            _stateManager = stateManager;

            _boosterViewObjectLeft = stateManager.Display.AddChild(BoosterPlacerLeft, "BoosterViewObject").GetComponent<BoosterViewObject>();
            _boosterViewObjectLeft.SetBooster(stateManager, boosterView);
            // The overlay icon is hidden on both copies.
            _boosterViewObjectLeft.OverlayIcon.enabled = false;

            _boosterViewObjectRight = stateManager.Display.AddChild(BoosterPlacerRight, "BoosterViewObject").GetComponent<BoosterViewObject>();
            _boosterViewObjectRight.SetBooster(stateManager, boosterView);
            _boosterViewObjectRight.OverlayIcon.enabled = false;

            _cacheTransform = transform;
            _alpha = 0;
        }


        public void SetColor(string color)
        {
            BoosterColorView colorView = _stateManager.Views.Match3View.BoosterColorView[color];

            _boosterViewObjectLeft.Background.color = colorView.Color;
            _boosterViewObjectRight.Background.color = colorView.Color;
        }


        public void SetPosition(UnityEngine.Vector3 pos, bool isRight)
        {
            // Toggles an arrow only when its state differs. The left arrow is shown when isRight
            // is false and the right arrow when it is true.
            if (ArrowLeft.activeSelf == isRight)
            {
                ArrowLeft.SetActive(!isRight);
            }

            if (ArrowRight.activeSelf != isRight)
            {
                ArrowRight.SetActive(isRight);
            }

            _cacheTransform.localPosition = pos;
        }


        public void SetActive(bool active, float time, bool destroy)
        {
            // Stopping earlier fades keeps two coroutines from changing _alpha at once. It also
            // cancels any destroy that an interrupted fade would have done.
            StopAllCoroutines();
            StartCoroutine(AnimateFade(active, time, destroy));
        }

        private IEnumerator AnimateFade(bool active, float time, bool destroy)
        {
            bool isFade = true;
            // Rate per second. E.g. a time of 0.5 adds 2 per second when fading in, taking about
            // half a second to go from 0 to 1. Fading out uses the negative rate.
            float delta = 1 / time * (active ? 1 : -1);
            while (isFade)
            {
                _alpha += delta * UnityEngine.Time.deltaTime;

                // Clamping ends the loop, and the widgets still receive the clamped value before
                // the final yield.
                if (active && _alpha > 1)
                {
                    isFade = false;
                    _alpha = 1;
                }
                if (!active && _alpha < 0)
                {
                    isFade = false;
                    _alpha = 0;
                }

                Left.alpha = _alpha;
                Right.alpha = _alpha;

                yield return new UnityEngine.WaitForEndOfFrame();
            }

            if (destroy)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }
}
