/*
 * Shows a tooltip for a target collider after a short hover or press, playing Show and Hide
 * animator triggers on one of four orientation variants. Init must run first: it wires NGUI press
 * and hover events on the collider, and until it has run the text properties, key setters and
 * SetActive do nothing. Title and Text are written into all four variants so that switching
 * orientation keeps the content, while reads come from the current one. Hover and press each start
 * a delayed timer that shows the tooltip, and a release hides it only if that same path had shown
 * it. While Lock is true, the input handlers, SetActive and the per-frame checks return early,
 * freezing the current state.
 */
namespace Assets.game.views.Widgets
{
  using Assets.game.views.Orientation;
    using UnityEngine;
    using System.Collections.Generic;

    public class UiAnimatedTooltip : MonoBehaviour
    {
        public bool Lock { get; set; }
        /// <summary>
        /// Gates only hover; a press still opens the tooltip when this is false. Init sets it to
        /// true.
        /// </summary>
        public bool CanHover { get; set; }

        public string Title
        {
            get
            {
                // Before Init the variant list and current orientation are unset, so reads return
                // an empty string.
                if (!_inited)
                {
                    return string.Empty;
                }

                // Reads only the current orientation's label; the other variants hold the same
                // text because the setter writes all of them.
                return _currentOrientation.TitleLabel.text;
            }

            set
            {

                if (!_inited)
                {
                    return;
                }

                foreach (TooltipOrientationController controller in this._orientations)
                {
                    // UILocalize is turned off before writing so the localizer does not replace
                    // the raw value with a key's text; SetTitleKey turns it back on.
                    controller.TitleLabel.GetComponent<UILocalize>().enabled = false;
                    controller.TitleLabel.text = value;

                    // The small title mirrors the main title because the small object is what
                    // Update shows when Text is empty.
                    controller.SmallTitleLabel.GetComponent<UILocalize>().enabled = false;
                    controller.SmallTitleLabel.text = value;
                }

            }
        }

        public string Text
        {
            get
            {

                if (!_inited)
                {
                    return string.Empty;
                }

                return _currentOrientation.TextLabel.text;
            }

            set
            {
                if (!_inited)
                {
                    return;
                }

                foreach (TooltipOrientationController controller in _orientations)
                {
                    controller.TextLabel.GetComponent<UILocalize>().enabled = false;
                    controller.TextLabel.text = value;
                }
            }
        }

        public TooltipOrientationController OrientationLeft;
        public TooltipOrientationController OrientationRight;
        public TooltipOrientationController OrientationTop;
        public TooltipOrientationController OrientationBottom;

        /// <summary>
        /// Filled by Init with the four public variants in left, right, top, bottom order; the text
        /// and key setters loop over it.
        /// </summary>
        private List<TooltipOrientationController> _orientations;

        private TooltipOrientationController _currentOrientation;

        private BoxCollider _collider;

        /// <summary>
        /// Pending delayed-show timers; each new press or hover disposes the previous one before
        /// creating another.
        /// </summary>
        private Timer _pressTimer;
        private Timer _howerTimer;

        private Transform _cachedTransform;
        private Transform _targetTransform;

        private bool _inited;
        private bool _isActive;
        /// <summary>
        /// _preessed and _hower record which input path showed the tooltip, so a release hides only
        /// what that path opened. _current is true while the pointer presses or hovers the collider
        /// and drives Update and LateUpdate.
        /// </summary>
        private bool _preessed;
        private bool _hower;
        private bool _current;

        /// <summary>
        /// Added in the target parent's local space; see SetPosition.
        /// </summary>
        private Vector3 _offset = Vector3.zero;

        private void Awake()
        {
            _isActive = false;
        }

        public void Init(Transform targetTransform, BoxCollider targetCollider, TooltipOrientation orientation)
        {
            // A second call is ignored, so events are subscribed once and the orientation passed
            // later has no effect here.
            if (_inited)
            {
                return;
            }

            _cachedTransform = this.transform;
            _targetTransform = targetTransform;

            // Positioning runs before the variant list is built because it needs only the two
            // transforms.
            SetPosition();

            this._orientations = new List<TooltipOrientationController> { this.OrientationLeft, this.OrientationRight, this.OrientationTop, this.OrientationBottom };
            this._collider = targetCollider;

            SetOrientation(orientation);

            UIEventListener.Get(this._collider.gameObject).onPress += OnColliderPress;
            UIEventListener.Get(this._collider.gameObject).onHover += OnColliderHover;

            this.CanHover = true;

            // Set before clearing Title and Text, because both setters return early while _inited
            // is false.
            _inited = true;

            this.Title = string.Empty;
            this.Text = string.Empty;
        }

        public void SetOffset(Vector3 offset)
        {
            _offset = offset;
            SetPosition();
        }

        private void SetPosition()
        {
            // Converts the target's local position plus the offset from the parent's space to
            // world space, so the offset scales and rotates with that parent. Example:
            // localPosition (10,0,0) and offset (0,50,0) give the parent-space point (10,50,0).
            // The target needs a parent.
            _cachedTransform.position = _targetTransform.parent.TransformPoint(_targetTransform.localPosition + _offset);
        }

        public void SetOrientation(TooltipOrientation orientation)
        {
            // A value outside the four listed cases leaves the current orientation unchanged.
            switch (orientation)
            {
                case TooltipOrientation.Left:

                    _currentOrientation = this.OrientationLeft;

                    break;

                case TooltipOrientation.Right:

                    _currentOrientation = this.OrientationRight;

                    break;

                case TooltipOrientation.Top:

                    _currentOrientation = this.OrientationTop;

                    break;

                case TooltipOrientation.Bottom:

                    _currentOrientation = this.OrientationBottom;

                    break;
            }
        }

        private void OnColliderHover(GameObject go, bool state)
        {
            // A locked tooltip ignores hover completely, and _current keeps its previous value.
            if (this.Lock || !this.CanHover)
            {
                return;
            }

            _current = state;

            if (state)
            {
                if (this._howerTimer != null)
                {
                    this._howerTimer.Dispose();
                }

                // Showing waits 0.3 seconds after the pointer enters; leaving disposes the pending
                // timer.
                _howerTimer = Timer.Create(0.3f, obj =>
                {
                    _hower = true;
                    SetActive(true);
                }, true);
            }
            else
            {
                if (this._howerTimer != null)
                {
                    this._howerTimer.Dispose();
                }

                // Hides only when hover had shown it, so a tooltip opened by a press is not closed
                // by the pointer leaving.
                if (_hower)
                {
                    SetActive(false);
                }
                _hower = false;
            }
        }

        private void OnColliderPress(GameObject go, bool state)
        {

            if (this.Lock)
            {
                return;
            }

            _current = state;

            if (state)
            {
                if (this._pressTimer != null)
                {
                    this._pressTimer.Dispose();
                }

                // Press uses a shorter 0.2 second delay than hover.
                this._pressTimer = Timer.Create(0.2f, obj =>
                    {
                        _preessed = true;
                        SetActive(true);
                    }, true);
            }
            else
            {
                if (this._pressTimer != null)
                {
                    this._pressTimer.Dispose();
                }

                if (_preessed)
                {
                    SetActive(false);
                }
                _preessed = false;
            }
        }

        public void SetActive(bool enable)
        {
            // An empty Title blocks both showing and hiding, so SetActive has no effect until a
            // title is set.
            if (!_inited || this.Lock || string.IsNullOrEmpty(this.Title))
            {
                return;
            }

            if (enable)
            {
                // Triggers and repositioning fire only on the hidden-to-shown change, so repeated
                // calls with true do not restart the animation. The opposite trigger is reset
                // first because an Animator trigger stays set until a transition consumes it.
                if (!this._isActive)
                {
                    this._currentOrientation.TooltipAnimator.ResetTrigger("Hide");
                    this._currentOrientation.TooltipAnimator.SetTrigger("Show");

                    SetPosition();
                }

                this._isActive = true;
            }
            else
            {
                if (this._isActive)
                {
                    this._currentOrientation.TooltipAnimator.SetTrigger("Hide");
                    this._currentOrientation.TooltipAnimator.ResetTrigger("Show");
                }

                this._isActive = false;
            }
        }

        public void SetTitleKey(string key)
        {
            if (!_inited)
            {
                return;
            }

            foreach (TooltipOrientationController controller in _orientations)
            {
                FillLabel(controller.TitleLabel, key);
                FillLabel(controller.SmallTitleLabel, key);
            }
        }

        public void SetTextKey(string key)
        {
            if (!_inited)
            {
                return;
            }

            foreach (TooltipOrientationController controller in this._orientations)
            {
                FillLabel(controller.TextLabel, key);
            }
        }

        private void FillLabel(UILabel label, string key)
        {
            var labelLocal = label.GetComponent<UILocalize>();

            // For a key missing from the table, UILocalize is turned off and the label keeps its
            // current text.
            if (Localization.Exists(key))
            {
                labelLocal.enabled = true;
                // Text is set at once from the table, and the key is stored so UILocalize can
                // localize the label again later.
                label.text = Localization.Get(key, string.Empty);
                labelLocal.key = key;
            }
            else
            {
                labelLocal.enabled = false;
            }
        }

        private void Update()
        {
            // Runs only while the pointer presses or hovers the collider.
            if (!_inited || this.Lock || !_current)
            {
                return;
            }

            var isTextEmpty = string.IsNullOrEmpty(this.Text);

            // An empty Text switches the current variant to its small object, whose
            // SmallTitleLabel mirrors Title.
            this._currentOrientation.FullObject.SetActive(!isTextEmpty);
            this._currentOrientation.SmallObject.SetActive(isTextEmpty);
        }

        private void LateUpdate()
        {
            if (!_inited || this.Lock)
            {
                return;
            }

            // Any left click or touch while the pointer is not on the collider hides the tooltip,
            // so tapping elsewhere closes it.
            if (Input.GetMouseButtonDown(0) || Input.touchCount > 0)
            {
                if (!_current)
                {
                    SetActive(false);
                }
            }
        }

        private void OnDestroy()
        {
            if (this._pressTimer != null)
            {
                this._pressTimer.Dispose();
            }

            if (this._howerTimer != null)
            {
                this._howerTimer.Dispose();
            }
        }
    }
}
