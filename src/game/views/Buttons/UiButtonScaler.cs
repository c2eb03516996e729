/*
 * Animates RootObject's scale from hover and press events on its own GameObject. It uses the same
 * idle pulse and hover logic as the button controller, but has no sounds, sprites or StateManager.
 * The constants are stronger (1.06 and 0.94 at 2.5 scale units per second), press and release are
 * single-step animations, and nothing gates the animation except a missing RootObject. RootObject
 * must be assigned before Awake, which dereferences it directly.
 */
namespace Assets.game.views.Buttons
{
    using UnityEngine;

    public class UiButtonScaler : MonoBehaviour
    {
        public Transform RootObject;

        public bool ResetScaleOnDragOut;
        public bool RescaleWhenNotHovered;
        public Texture2D cursorTexture;

        private bool _hovered;
        private bool _pressed;
        private bool _rescaling;
        private bool _rescalingUp;
        private bool _initialized;
        /// <summary>
        /// Seconds of idleness before the looping pulse starts.
        /// </summary>
        private const float WaitForAnimTimeMax = 1f;

        private Vector3 _hoveredScale;
        private Vector3 _pressedScale;
        private Vector3 _scaleSpeed;
        private Vector3 _highlightScaleSpeed;

        private string _backgroundActiveSprite;
        private string _backgroundArrowActiveSprite;
        private string _iconActiveSprite;

        private float _waitForAnimTime;
        private TweenScale _scaler;

        private void Awake()
        {
            this._hoveredScale = new Vector3(1.06f, 1.06f, 1f);
            this._pressedScale = new Vector3(0.94f, 0.94f, 1f);
            this._scaleSpeed = new Vector3(2.5f, 2.5f, 0f);
            this._highlightScaleSpeed = new Vector3(0.15f, 0.15f, 0f);

            UIEventListener.Get(gameObject).onPress += this.OnPressed;
            UIEventListener.Get(gameObject).onHover += this.OnHovered;
            this._hovered = false;
            this._pressed = false;
            this._scaler = this.RootObject.GetComponent<TweenScale>();
            if (this._scaler == null)
                this._scaler = this.RootObject.gameObject.AddComponent<TweenScale>();
            // The curve is 0 at both ends, so each 2-second loop begins and ends at scale 1.
            this._scaler.animationCurve =
                new AnimationCurve(new Keyframe(0f, 0f, 10f, 10f), new Keyframe(1f, 0f, 5f, 5f));
            this._scaler.style = UITweener.Style.Loop;
            this._scaler.from = new Vector3(1f, 1f, 1f);
            this._scaler.to = new Vector3(1.1f, 1.1f, 1f);
            this._scaler.duration = 2f;
            this._scaler.enabled = false;

            this._initialized = true;
        }

        #region Rescaling

        /// <summary>
        /// Hover and press only record state here. The animation reads it in Update.
        /// </summary>
        private void OnHovered(GameObject go, bool state)
        {
            this._hovered = state;
        }

        private void OnPressed(GameObject go, bool state)
        {
            this._pressed = state;
        }

        private void Update()
        {
            this.BeforeUpdate();

            if (this.RootObject == null)
                return;

            if (this.RescaleWhenNotHovered && this.IdleRescaleAnimation())
                return;

            this.HoveredRescaleAnimation();
        }

        /// <summary>
        /// Idle counting and tween control work the same way as in the button controller: the
        /// counter resets on hover or press, and the tween restarts from frame 0 when it is
        /// enabled.
        /// </summary>
        private bool IdleRescaleAnimation()
        {
            if (!this._hovered && !this._pressed)
            {
                if (this._waitForAnimTime < UiButtonScaler.WaitForAnimTimeMax)
                {
                    this._waitForAnimTime += Time.deltaTime;
                }
                else
                {
                    this._rescaling = true;
                }
            }
            else
            {
                this._waitForAnimTime = 0f;
                this._rescaling = false;
            }

            if (this._rescaling)
            {
                if (this._scaler.enabled == false)
                {
                    this._scaler.tweenFactor = 0;
                    this._scaler.Sample(0, true);
                    this._scaler.enabled = true;
                }

                return true;
            }

            if (this._scaler.enabled)
            {
                this._scaler.enabled = false;
            }

            return false;
        }

        private void HoveredRescaleAnimation()
        {
            if (this._pressed)
            {
                // Shrinks until both axes reach 0.94 or below, with no clamp. At 60 fps each step
                // is about 0.042, so from 1.0 it goes 0.958, then 0.917, and stops.
                if (this.RootObject.localScale.x > this._pressedScale.x &&
                    this.RootObject.localScale.y > this._pressedScale.y)
                {
                    this.RootObject.localScale -= this._scaleSpeed * Time.deltaTime;
                }
            }
            else if (this._hovered)
            {
                // Clears the hover flag when NGUI reports a different hovered object.
                if (UICamera.hoveredObject != gameObject)
                {
                    this._hovered = false;
                }

                if (this.RootObject.localScale.x < this._hoveredScale.x &&
                    this.RootObject.localScale.y < this._hoveredScale.y)
                {
                    this.RootObject.localScale += this._scaleSpeed*Time.deltaTime;
                }

                if (this.RootObject.localScale.x > this._hoveredScale.x &&
                    this.RootObject.localScale.y > this._hoveredScale.y)
                {
                    this.RootObject.localScale = this._hoveredScale;
                }
            }
            else
            {
                // Already exactly at rest, so the frame does nothing.
                if (this.RootObject.localScale == Vector3.one)
                    return;

                bool isSet = false;

                // A frame that grows the scale past 1 is undone by the shrink below, and isSet
                // still holds, so it snaps to 1. Example: 0.962 grows to 1.003, shrinks to 0.962,
                // then snaps to 1.
                if (this.RootObject.localScale.x < 1f && this.RootObject.localScale.y < 1f)
                {
                    this.RootObject.localScale += this._scaleSpeed * Time.deltaTime;
                    isSet = true;
                }

                if (this.RootObject.localScale.x > 1f && this.RootObject.localScale.y > 1f)
                {
                    this.RootObject.localScale -= this._scaleSpeed * Time.deltaTime;
                }
                else
                {
                    // A shrink that lands below 1 is not snapped; a later grow frame finishes it.
                    // Example: 1.018 shrinks to 0.977, and the next frame snaps it to 1.
                    isSet = false;
                }

                if (isSet)
                {
                    this.RootObject.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// Overridable hook that runs at the start of every Update.
        /// </summary>
        protected virtual void BeforeUpdate()
        {
        }

        #endregion
    }
}
