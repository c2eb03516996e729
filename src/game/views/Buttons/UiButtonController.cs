/*
 * Drives an NGUI button: it listens for press and hover on its own GameObject, plays sound effects
 * through a StateManager, and animates the scale of RootObject every frame. Awake sets the scale
 * constants, subscribes the listeners and prepares a looping TweenScale that starts disabled. Init
 * must come next: it stores the StateManager that ChangeState, MarkButton and the sounds read, and
 * it can take a ButtonPlacer that picks the background sprite by size and colour and copies the
 * placer's width. Each Update runs the BeforeUpdate hook, may remove a pending arrow marker, then
 * plays either the idle pulse tween or the hover and press scale animation. Subclasses extend
 * InnerInit, ChangeState and BeforeUpdate.
 */
namespace Assets.game.views.Buttons
{
    using System;
    using Assets.game.modelsView.content;
    using Assets.game.stateManager;
    using UnityEngine;

    public class UiButtonController : MonoBehaviour
    {
        public UIWidget Widget;
        public UIWidget WidgetBackground;
        public Transform RootObject;
        public UISprite Background;
        public UISprite BackgroundArrow;
        public UISprite Icon;
        public UILabel Label;
        public bool ResetScaleOnDragOut;
        public bool RescaleWhenNotHovered;
        public bool SaveColor;
        public Action OnInitCompletedAction;
        /// <summary>
        /// When false, Update skips every scale animation, but arrow removal still runs.
        /// </summary>
        public bool NeedRescale = true;
        protected bool _hovered;
        protected bool _pressed;
        /// <summary>
        /// True while the idle pulse tween owns the scale. While it is true, the hover and press
        /// animation is not run.
        /// </summary>
        protected bool _rescaling;
        protected bool _rescalingUp;
        protected bool _initialized;

        protected Vector3 _hoveredScale;
        protected Vector3 _pressedScale;
        /// <summary>
        /// Scale change per second. Each frame it is multiplied by Time.deltaTime, so 2 means 2
        /// scale units per second.
        /// </summary>
        protected Vector3 _scaleSpeed;
        protected Vector3 _highlightScaleSpeed;

        protected string _backgroundActiveSprite;
        protected string _backgroundArrowActiveSprite;
        protected string _iconActiveSprite;

        protected ButtonSize CurrentSize;
        protected ButtonPlacer Placer;

        /// <summary>
        /// Seconds the button must be neither hovered nor pressed before the idle pulse starts.
        /// </summary>
        protected float _waitForAnimTimeMax = 1f;
        protected float _waitForAnimTime;
        protected float CurrentAnimPos;

        protected StateManager StateManager;
        protected TweenScale Scaler;
        /// <summary>
        /// Restored whenever the button is not pressed. It is protected so that subclasses can
        /// replace it.
        /// </summary>
        protected Color _backgroundDefaultColor = new Color32(255, 255, 255, 255);
        /// <summary>
        /// Applied to Background for as long as the button is held down.
        /// </summary>
        private readonly Color _backgroundSelectedColor = new Color32(255, 255, 255, 255);
        private GameObject _arrowPointer;
        /// <summary>
        /// Set by MarkButton. When it is set, the next Update that sees any active input source
        /// removes the arrow.
        /// </summary>
        private bool _unmarkOnAnyClick;

        /// <summary>
        /// Phase flags for the press bounce. They are set one after another as the scale passes
        /// each threshold, and they are cleared whenever the button is not pressed.
        /// </summary>
        private bool _isScaled1;
        private bool _isScaled2;
        private bool _isScaled3;

        /// <summary>
        /// Phase flags for the release bounce. They are cleared only when a press begins, so the
        /// full bounce plays once after each press.
        /// </summary>
        private bool _isScaled4;
        private bool _isScaled5;
        private bool _isScaled6;

        public Texture2D cursorTexture;

        /// <summary>
        /// Becomes true in Init and then follows SetActive.
        /// </summary>
        public bool IsActiveGO { get; private set; }

        /// <summary>
        /// RootObject is dereferenced here without a null check, so it must be assigned before the
        /// object wakes. This differs from Update, which tolerates a missing RootObject.
        /// </summary>
        private void Awake()
        {
            this._hoveredScale = new Vector3(1.05f, 1.05f, 1f);
            this._pressedScale = new Vector3(0.9f, 0.9f, 1f);
            this._scaleSpeed = new Vector3(2f, 2f, 0f);
            this._highlightScaleSpeed = new Vector3(0.15f, 0.15f, 0f);

            if (this.Background != null && !this.SaveColor)
            {
                this.Background.color = this._backgroundDefaultColor;
            }

            UIEventListener.Get(gameObject).onPress += this.OnPressed;
            UIEventListener.Get(gameObject).onHover += this.OnHovered;
            this._hovered = false;
            this._pressed = false;
            this.Scaler = this.RootObject.GetComponent<TweenScale>();
            if (this.Scaler == null)
                this.Scaler = this.RootObject.gameObject.AddComponent<TweenScale>();
            // The curve is 0 at both keyframes, so each 2-second loop starts and ends at `from`
            // (scale 1). The tangents make the scale swell towards `to` in between.
            this.Scaler.animationCurve =
                new AnimationCurve(new Keyframe(0f, 0f, 10f, 10f), new Keyframe(1f, 0f, 5f, 5f));
            this.Scaler.style = UITweener.Style.Loop;
            this.Scaler.from = new Vector3(1f, 1f, 1f);
            this.Scaler.to = new Vector3(1.1f, 1.1f, 1f);
            this.Scaler.duration = 2f;
            this.Scaler.ignoreTimeScale = false;
            // Only IdleRescaleAnimation enables the tween. Until then the manual scale code is in
            // control.
            this.Scaler.enabled = false;
        }

        /// <summary>
        /// The StateManager is stored before SetType because ChangeState reads its content views.
        /// The placer overrides RescaleWhenNotHovered. OnInitCompletedAction fires only after
        /// InnerInit, so listeners see a finished setup.
        /// </summary>
        public void Init(StateManager stateManager, ButtonPlacer placer = null)
        {
            this.IsActiveGO = true;
            this.StateManager = stateManager;
            this.Placer = placer;
            if (placer != null)
            {
                this.SetType(this.Placer.ButtonSize, this.Placer.ButtonColor);
                this.RescaleWhenNotHovered = placer.ScaleWhenNotHover;
            }
            this.InnerInit();

            this._initialized = true;
            if (this.OnInitCompletedAction != null)
            {
                this.OnInitCompletedAction();
            }
        }

        /// <summary>
        /// Resets the scale to 1. With a placer, it centres the button at its parent's origin and
        /// copies the placer widget's width.
        /// </summary>
        protected virtual void InnerInit()
        {
            if (this.RootObject != null)
            {
                this.RootObject.localScale = Vector3.one;
            }

            if (this.Placer != null)
            {
                this.transform.localPosition = Vector3.zero;
                this.SetSize(this.Placer.gameObject.GetComponent<UIWidget>());
            }
        }

        /// <summary>
        /// The size must be stored before ChangeState, because ChangeState uses it to build the
        /// sprite key.
        /// </summary>
        protected void SetType(ButtonSize size, ButtonColor color)
        {
            this.CurrentSize = size;
            this.ChangeState(color);
        }

        /// <summary>
        /// Looks up the background sprite under a key built from enum names. For example,
        /// ButtonColor.Red gives "button_" + size name + "_Red_Icon". If no size was ever set, the
        /// default value of CurrentSize is used.
        /// </summary>
        public virtual void ChangeState(ButtonColor color)
        {
            // None changes nothing: not the sprite, not the collider, not the scale.
            if (color == ButtonColor.None)
            {
                return;
            }

            var view = this.StateManager.Views.ContentsView["button_" + this.CurrentSize + "_" + color + "_Icon"];

            this.Background.atlas = this.StateManager.Display.LoadAtlas(view);
            this.Background.spriteName = view.Sprite;

            var boxCol = this.GetComponent<BoxCollider>();
            if (boxCol != null)
            {
                // An Inactive button loses its collider, so it receives no press or hover events.
                boxCol.enabled = color != ButtonColor.Inactive;
            }

            if (color != ButtonColor.Inactive)
            {
                return;
            }

            // Inactive also stops the idle pulse and snaps the scale back to 1. Switching back to
            // another colour does not turn RescaleWhenNotHovered on again.
            this.RescaleWhenNotHovered = false;
            this._rescaling = false;
            if (this.Scaler != null)
                this.Scaler.enabled = false;
            this.RootObject.localScale = Vector3.one;
        }

        /// <summary>
        /// Copies the given widget's width onto both Widget and WidgetBackground. If any of the
        /// three is null, neither is changed.
        /// </summary>
        public void SetSize(UIWidget widget)
        {
            if (widget == null || this.WidgetBackground == null || this.Widget == null)
            {
                return;
            }
            var val = this.Widget;
            var width = widget.width;
            this.WidgetBackground.width = width;
            val.width = width;
        }


        /// <summary>
        /// Plays the over sound only when the pointer enters (state true). It plays nothing before
        /// Init has set a StateManager.
        /// </summary>
        private void OnHovered(GameObject go, bool state)
        {
            this._hovered = state;

            if (!this._hovered || this.StateManager == null)
                return;

            this.StateManager.SoundManager.PlayFxSound("button_over");
        }

        /// <summary>
        /// Plays the click sound on release (state false), not on press down.
        /// </summary>
        private void OnPressed(GameObject go, bool state)
        {
            this._pressed = state;

            if (this._pressed || this.StateManager == null)
                return;

            this.StateManager.SoundManager.PlayFxSound("button_click");
        }

        /// <summary>
        /// Records the current sprite names as the active set. SetActiveSprites does nothing until
        /// this has captured both the background and the icon.
        /// </summary>
        public void UpdateActiveSprites()
        {
            if (this.Background != null)
            {
                this._backgroundActiveSprite = this.Background.spriteName;
            }

            if (this.BackgroundArrow != null)
            {
                this._backgroundArrowActiveSprite = this.BackgroundArrow.spriteName;
            }

            if (this.Icon != null)
            {
                this._iconActiveSprite = this.Icon.spriteName;
            }
        }

        /// <summary>
        /// Switches between the recorded names and the same names with "_Inactive" appended; for
        /// example, a background named X becomes "X_Inactive". The arrow sprite is optional and is
        /// skipped when none was recorded.
        /// </summary>
        public void SetActiveSprites(bool active)
        {
            if (string.IsNullOrEmpty(this._backgroundActiveSprite) || string.IsNullOrEmpty(this._iconActiveSprite))
                return;

            if (active)
            {
                this.Background.spriteName = this._backgroundActiveSprite;
                if (string.IsNullOrEmpty(this._backgroundArrowActiveSprite) == false)
                {
                    this.BackgroundArrow.spriteName = this._backgroundArrowActiveSprite;
                }
                this.Icon.spriteName = this._iconActiveSprite;
            }
            else
            {
                this.Background.spriteName = this._backgroundActiveSprite + "_Inactive";
                if (string.IsNullOrEmpty(this._backgroundArrowActiveSprite) == false)
                {
                    this.BackgroundArrow.spriteName = this._backgroundArrowActiveSprite + "_Inactive";
                }
                this.Icon.spriteName = this._iconActiveSprite + "_Inactive";
            }
        }

        /// <summary>
        /// Hides only RootObject. This GameObject stays active, so Update keeps running. The
        /// collider is toggled to match.
        /// </summary>
        public void SetActive(bool active)
        {
            this.IsActiveGO = active;

            this.RootObject.gameObject.SetActive(active);

            var boxCol = this.GetComponent<BoxCollider>();
            if (boxCol != null)
            {
                boxCol.enabled = active;
            }
        }

        /// <summary>
        /// Replaces any existing marker with a new arrow, parented to Background. The angle is in
        /// degrees about Z, and the offsets are in Background's local space.
        /// </summary>
        public void MarkButton(float arrowAngle = 0f, float offsetX = 0f, float offsetY = 0f, bool unmarkOnAnyClick = false)
        {
            if (this._arrowPointer != null)
            {
                Destroy(this._arrowPointer);
            }

            this._arrowPointer = NGUITools.AddChild(this.Background.gameObject,
                this.StateManager.Display.LoadPrefab("tutorial_arrow_vertical"));

            this._arrowPointer.transform.localRotation = Quaternion.Euler(0f, 0f, arrowAngle);
            this._arrowPointer.transform.localPosition = new Vector3(offsetX, offsetY, 0f);

            // The arrow gets Background's layer so that the same camera draws it together with the
            // button.
            ChangeLayersRecursively(this._arrowPointer.transform, this.Background.gameObject.layer);

            this._unmarkOnAnyClick = unmarkOnAnyClick;
        }

        /// <summary>
        /// Returns true only if an arrow existed and was destroyed.
        /// </summary>
        public bool UnmarkButton()
        {
            var result = false;
            if (this._arrowPointer != null)
            {
                result = true;
                Destroy(this._arrowPointer);
                this._arrowPointer = null;
            }

            return result;
        }

        /// <summary>
        /// Sets the layer on the transform and, depth first, on its whole subtree.
        /// </summary>
        public static void ChangeLayersRecursively(Transform tr, int layer)
        {
            tr.gameObject.layer = layer;
            foreach (Transform t in tr)
                ChangeLayersRecursively(t, layer);
        }

        private void Update()
        {
            this.BeforeUpdate();

            // If MarkButton is called with unmarkOnAnyClick while a press is still held, the next
            // Update removes the arrow at once.
            if (this._unmarkOnAnyClick && UICamera.CountInputSources() > 0)
            {
                this.UnmarkButton();
                this._unmarkOnAnyClick = false;
            }

            if (this.RootObject == null || this.NeedRescale == false)
                return;

            // While the idle pulse is running, the hover and press animation is skipped for that
            // frame.
            if (this.RescaleWhenNotHovered && this.IdleRescaleAnimation())
                return;

            this.HoveredRescaleAnimation();
        }

        /// <summary>
        /// Counts idle time while the button is neither hovered nor pressed. Once the counter
        /// reaches 1 s, the next frame starts the pulse. Any hover or press clears the counter and
        /// stops the tween, which returns false. The manual animation then continues from whatever
        /// scale the tween left.
        /// </summary>
        private bool IdleRescaleAnimation()
        {
            if (!this._hovered && !this._pressed)
            {
                if (this._waitForAnimTime < this._waitForAnimTimeMax)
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
                if (this.Scaler.enabled == false)
                {
                    // The tween restarts from its first frame only on the frame it is enabled.
                    this.Scaler.tweenFactor = 0;
                    this.Scaler.Sample(0, true);
                    this.Scaler.enabled = true;
                }

                return true;
            }

            if (this.Scaler.enabled)
            {
                this.Scaler.enabled = false;
            }

            return false;
        }

        /// <summary>
        /// A press runs a damped bounce with the default constants: it shrinks at 2/s until it is
        /// at or below 0.9, grows at 0.8/s until it passes 0.96, shrinks at 0.4/s to 0.92 or below,
        /// then grows at 0.4/s until it passes 0.94, where it rests.
        /// </summary>
        private void HoveredRescaleAnimation()
        {
            if (this._pressed)
            {
                this._isScaled4 = false;
                this._isScaled5 = false;
                this._isScaled6 = false;

                if (this.Background != null && !this.SaveColor)
                {
                    this.Background.color = this._backgroundSelectedColor;
                }

                if (!this._isScaled1 && this.RootObject.localScale.x > this._pressedScale.x && this.RootObject.localScale.y > this._pressedScale.y)
                {
                    this.RootObject.localScale -= this._scaleSpeed * Time.deltaTime;
                }
                else if (!this._isScaled2 && this.RootObject.localScale.x <= this._pressedScale.x + 0.06 && this.RootObject.localScale.y <= this._pressedScale.y + 0.06)
                {
                    this._isScaled1 = true;
                    this.RootObject.localScale += this._scaleSpeed * 0.4f * Time.deltaTime;
                }
                else if (!this._isScaled3 && this.RootObject.localScale.x > this._pressedScale.x + 0.02 && this.RootObject.localScale.y > this._pressedScale.y + 0.02)
                {
                    this._isScaled2 = true;
                    this.RootObject.localScale -= this._scaleSpeed * 0.2f * Time.deltaTime;
                }
                else if (this.RootObject.localScale.x <= this._pressedScale.x + 0.04 && this.RootObject.localScale.y <= this._pressedScale.y + 0.04)
                {
                    this._isScaled3 = true;
                    this.RootObject.localScale += this._scaleSpeed * 0.2f * Time.deltaTime;
                }
            }
            else
            {
                this._isScaled1 = false;
                this._isScaled2 = false;
                this._isScaled3 = false;

                if (this.Background != null && !this.SaveColor)
                {
                    this.Background.color = this._backgroundDefaultColor;
                }

                // Hover grows the scale at 2/s and clamps it at _hoveredScale.
                if (this._hovered)
                {
                    // This clears the hover flag if NGUI no longer reports this object as hovered,
                    // even when no hover-out event arrived.
                    if (UICamera.hoveredObject != gameObject)
                    {
                        this._hovered = false;
                    }

                    if (this.RootObject.localScale.x < this._hoveredScale.x &&
                        this.RootObject.localScale.y < this._hoveredScale.y)
                    {
                        this.RootObject.localScale += this._scaleSpeed * Time.deltaTime;
                    }

                    if (this.RootObject.localScale.x > this._hoveredScale.x &&
                        this.RootObject.localScale.y > this._hoveredScale.y)
                    {
                        this.RootObject.localScale = this._hoveredScale;
                    }
                }
                else
                {
                    // Release bounce: it grows to 1.06, shrinks at 0.8/s to 1, grows at 0.4/s to
                    // 1.03, shrinks at 0.4/s, then snaps to exactly 1. Because flags 4 to 6 stay
                    // set until the next press, a later hover exit with no press skips straight to
                    // the 0.4/s shrink.
                    if (this.RootObject.localScale == Vector3.one)
                        return;

                    bool isSet = false;

                    if (!this._isScaled4 && this.RootObject.localScale.x < 1.06f && this.RootObject.localScale.y < 1.06f)
                    {
                        this.RootObject.localScale += this._scaleSpeed * Time.deltaTime;
                    }
                    else if (!this._isScaled5 && this.RootObject.localScale.x > 1f && this.RootObject.localScale.y > 1f)
                    {
                        this._isScaled4 = true;
                        this.RootObject.localScale -= this._scaleSpeed * 0.4f * Time.deltaTime;
                    }
                    else if (!this._isScaled6 && this.RootObject.localScale.x < 1.03f && this.RootObject.localScale.y < 1.03f)
                    {
                        this._isScaled5 = true;
                        this.RootObject.localScale += this._scaleSpeed * 0.2f * Time.deltaTime;
                    }
                    else if (this.RootObject.localScale.x > 1f && this.RootObject.localScale.y > 1f)
                    {
                        this._isScaled6 = true;
                        this.RootObject.localScale -= this._scaleSpeed * 0.2f * Time.deltaTime;
                    }
                    else
                    {
                        isSet = true;
                    }

                    if (isSet)
                    {
                        this.RootObject.localScale = Vector3.one;
                    }
                }
            }
        }

        /// <summary>
        /// Passing false keeps the local position, rotation and scale under the new parent.
        /// </summary>
        public void OnChangeOrientation(GameObject newPlacer)
        {
            this.transform.SetParent(newPlacer.transform, false);
        }

        /// <summary>
        /// Hook that each Update runs before the marker check and before any animation, even when
        /// RootObject is null.
        /// </summary>
        protected virtual void BeforeUpdate()
        {
        }
    }
}
