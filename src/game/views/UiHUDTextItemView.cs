/*
 * A single floating text label. Show sets the font, size and color and gets or adds position,
 * scale and alpha tweens. AnimateTween makes the text rise 70 units over the speed value, pop from
 * 0.4 to full scale, and fade out after a fixed delay. When the position tween ends, Finish hides
 * the object, resets its position and calls OnFinished so the owner can reuse it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views
{
    internal class UiHUDTextItemView : MonoBehaviour
    {
        public UIFont TotemrushFont;
        public UIFont SrnFont;

        public Action<GameObject> OnFinished;

        /// <summary>
        /// True from Show until Finish hides the item.
        /// </summary>
        [HideInInspector]
        public bool IsShow;
        private TweenScale _tweenScale;
        private TweenAlpha _tweenAlpha;
        private TweenPosition _tweenPosition;
        
        private float _speed;

        public void Show(string text, Color32? color, int size, float speed, string type,
            FontType fontType = FontType.Totemrush, bool setEffectColor = false)
        {
            IsShow = true;
            this._speed = speed;
            // Same as the scale tween's starting value, so the first frame does not jump.
            transform.localScale = new Vector3(0.4f, 0.4f);

            UILabel label = GetComponent<UILabel>();
            label.text = text;
            label.fontSize = size;
            // There is no default case: other font types keep the font and effect distance from
            // the item's previous use.
            switch (fontType)
            {
                case FontType.Totemrush:
                    label.bitmapFont = TotemrushFont;
                    label.effectDistance = new Vector2(2f, 4f);
                    break;
                case FontType.Srn:
                    label.bitmapFont = SrnFont;
                    label.effectDistance = new Vector2(1f, 2f);
                    break;
            }
            if (color != null)
            {
                label.color = color.Value;
                if (setEffectColor)
                {
                    // Each outline channel is the text channel minus 130, floored at 0, with alpha
                    // 255; the text color (200, 100, 50) gives an outline of (70, 0, 0).
                    int r = color.Value.r - 130;
                    if (r < 0) r = 0;
                    int g = color.Value.g - 130;
                    if (g < 0) g = 0;
                    int b = color.Value.b - 130;
                    if (b < 0) b = 0;
                    label.effectColor = new Color32((byte) r, (byte) g, (byte) b, 255);
                }
                // An explicit color turns the gradient off; with no color the text is white with
                // the gradient on.
                label.applyGradient = false;
            }
            else
            {
                label.color = Color.white;
                label.applyGradient = true;
            }

            // Pooled items keep their tween components, so after the first show these are reused,
            // not added again.
            _tweenScale = GetComponent<TweenScale>() ?? gameObject.AddComponent<TweenScale>();
            _tweenAlpha = GetComponent<TweenAlpha>() ?? gameObject.AddComponent<TweenAlpha>();
            _tweenPosition = GetComponent<TweenPosition>() ?? gameObject.AddComponent<TweenPosition>();

            AnimateTween();
        }

        private void AnimateTween()
        {
            // The rise starts at the position the owner set before Show; Finish resets it to zero
            // afterwards.
            _tweenPosition.from = transform.localPosition;
            _tweenPosition.to = transform.localPosition + new Vector3(0, 70);
            _tweenPosition.duration = _speed;
            _tweenPosition.ignoreTimeScale = true;
            // The curve dips to -0.3 at 20 %, so the text first drops about 21 units (0.3 × 70),
            // then rises to the full 70.
            _tweenPosition.animationCurve = new AnimationCurve(new[]
            {
                new Keyframe(0, 0, -2.5F, -2.5F),
                new Keyframe(0.2f, -0.3f, 0, 0),
                new Keyframe(1, 1, 1.6f, 1.6f),
            });
            
            // Registered as one-shot, so the callback is removed after it fires and repeated shows
            // do not stack callbacks.
            _tweenPosition.AddOnFinished(() => { StartCoroutine(Finish()); }, true);

            
            _tweenScale.from = new Vector3(0.4f, 0.4f);
            _tweenScale.to =  Vector3.one;
            // At the default speed 0.8 the pop lasts 0.32 s and the fade 0.24 s. The fade's 0.7 s
            // delay does not change with speed.
            _tweenScale.duration = _speed / 2.5f;
            _tweenScale.ignoreTimeScale = true;
            
            // The scale overshoots to 1.3 at 75 % of the tween, then settles at 1.
            _tweenScale.animationCurve = new AnimationCurve(new[]
            {
                new Keyframe(0, 0, 2, 2),
                new Keyframe(0.75f, 1.3f, 0, 0),
                new Keyframe(1, 1, -1.35f, -1.35f),
            });
            
            _tweenAlpha.from = 1;
            _tweenAlpha.to = 0;
            _tweenAlpha.delay = 0.7f;
            _tweenAlpha.duration = _speed / 3.33f;
            _tweenAlpha.ignoreTimeScale = true;
            // Tweens on an inactive object do not run, so the object is activated before they are
            // played.
            gameObject.SetActive(true);
            
            // Each tween is reset before playing so that a reused item starts again from its
            // from-values.
            _tweenPosition.ResetToBeginning();   
            _tweenPosition.PlayForward();

            _tweenScale.ResetToBeginning();
            _tweenScale.PlayForward();

            _tweenAlpha.ResetToBeginning();
            _tweenAlpha.PlayForward();
        }

        private IEnumerator Finish()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // The item is hidden and moved back to zero before OnFinished, so the owner gets back
            // an idle item ready for reuse.
            IsShow = false;
            gameObject.SetActive(false);
            gameObject.transform.localPosition = Vector3.zero;

            if (OnFinished != null)
            {
               OnFinished(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Stops any pending Finish and drops the callback, so a destroyed item never reports
            // back to its owner.
            StopAllCoroutines();
            OnFinished = null;
        }
        
    }
}
