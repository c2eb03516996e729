/*
 * Shows the events of one replay step. Booster events appear as a stack of shrinking, offset
 * buttons and star events as a separate row, with an arrow icon enabled for each kind that exists.
 * A short press on the first booster toggles between the stack and a fanned-out layout using
 * position and scale tweens. Booster buttons are kept in Events, keyed by their stacked position,
 * which Animate uses as the return target and OnOrientationChange rotates for portrait.
 */
using System.Collections.Generic;
using assets.framework.models.time;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs.uiTavern;
using UnityEngine;

namespace Assets.game.views.Widgets
{
    public class UiReplayStepView : MonoBehaviour
    {
        public GameObject PlacerEvent;
        public GameObject PlacerStarEvent;
        public UISprite SeparatorIcon;
        public UISprite ArrowBoosterIcon;
        public UISprite ArrowStarIcon;
        private StateManager _stateManager;
        private int _stepIndex;
        private bool _isShow;
        private double _time;
        private double _timeUpdate;
        /// <summary>
        /// Only booster buttons are added here, so star buttons are neither animated nor rotated.
        /// </summary>
        private readonly Dictionary<Vector3, Transform> Events = new Dictionary<Vector3, Transform>();

        public void Init(StateManager stateManager, int stepIndex)
        {
            _stateManager = stateManager;
            _stepIndex = stepIndex;
            ArrowBoosterIcon.enabled = false;
            ArrowStarIcon.enabled = false;
        }

        /// <summary>
        /// Records the time on press and toggles the fan only if the release comes less than 0.2
        /// later on GetUnixTimeDouble's clock, so long presses are ignored.
        /// </summary>
        private void OnEventPress(GameObject go, bool state)
        {
            if (state)
            {
                _time = TimeValue.GetUnixTimeDouble(0);
            }
            else
            {
                if (TimeValue.GetUnixTimeDouble(0) - _time < 0.2f)
                {
                    Animate();
                }
            }
        }

        private void Animate()
        {
            // The fan target multiplies x by 6 and sets y to -sqrt(2i) * 20, where i counts
            // entries in enumeration order. For example, key (-15, -3) at i = 1 goes to (-90,
            // about -28.3). Hiding tweens each button back to its key.
            _isShow = !_isShow;
            var i = 0;
            foreach (var ui in Events)
            {
                var to = new Vector3(ui.Key.x * 6f, -Mathf.Sqrt(i * 2f) * 20f);
                // Existing tweens are reused and missing ones added. ResetToBeginning followed by
                // PlayForward restarts each tween from the current transform.
                var pos = ui.Value.GetComponent<TweenPosition>() ?? ui.Value.gameObject.AddComponent<TweenPosition>();
                pos.from = ui.Value.localPosition;
                pos.to = _isShow ? to : ui.Key;
                pos.duration = _isShow ? 0.3f : 0.2f;
                pos.animationCurve = _isShow
                    ? new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.2f, 1f, 4f, 2f), new Keyframe(1f, 1f, 0f, 0f))
                    : new AnimationCurve(new Keyframe(0f, 0f, 12f, 12f), new Keyframe(0.2f, 1f, 1f, 1f), new Keyframe(1f, 1f, 0f, 0f));
                pos.ResetToBeginning();
                pos.PlayForward();
                var scale = ui.Value.GetComponent<TweenScale>() ?? ui.Value.gameObject.AddComponent<TweenScale>();
                scale.from = ui.Value.localScale;
                // Shown buttons grow to full size; hidden ones shrink back to 1 - 0.1i, as set in
                // AddEvents.
                scale.to = _isShow ? Vector3.one : Vector3.one * (1f - i * 0.1f);
                scale.duration = pos.duration;
                scale.animationCurve = pos.animationCurve;
                scale.ResetToBeginning();
                scale.PlayForward();

                i++;
            }
        }

        public void AddEvents(List<string> keys)
        {
            var types = new List<string>();
            var stars = new List<string>();
            // Keys equal to "stars" go to the star row, and every other key is a booster type.
            foreach (var key in keys)
            {
                if (key == "stars")
                {
                    stars.Add(key);
                }
                else
                {
                    types.Add(key);
                }
            }

            for (var i = 0; i < types.Count; i++)
            {
                var path = types[i];
                // This type gets no button, but i still advances, so the following buttons keep
                // their index-based offsets.
                if (path == "tutorial_selected_booster")
                {
                    continue;
                }

                var ui = _stateManager.Display.AddChild(PlacerEvent, "booster_use_event_button");
                ui.transform.localPosition = new Vector3(-i * 15, -i * 3);
                ui.transform.localScale = Vector3.one * (1f - i * 0.1f);
                var controller = ui.GetComponent<UiButtonControllerEventScaleModRotated>();
                controller.Background.SetActive(false);
                var eventId = path;
                var go = _stateManager.Display.AddChild(controller.PlacerForObject.gameObject, "UIBoosterView", true);
                var widget = go.GetComponent<UIBoosterView>();
                widget.Init(_stateManager, eventId, true, TooltipOrientation.Top);
                // Depth drops by 150 per step and by 20 per button. Step 0 gives 2850, 2830 and so
                // on, and step 1 starts at 2700, so later steps and later buttons get lower
                // depths.
                _stateManager.Display.SetDepthRecursively(controller.transform, 3000 - 150 * (_stepIndex + 1) - i * 20);
                // Only the button at index 0, the top of the stack, listens for presses.
                if (i == 0)
                {
                    UIEventListener.Get(widget.Widget).onPress += OnEventPress;
                }

                Events[ui.transform.localPosition] = ui.transform;
            }

            ArrowBoosterIcon.enabled = types.Count > 0;
            for (var i = 0; i < stars.Count; i++)
            {
                var ui = _stateManager.Display.AddChild(PlacerStarEvent, "booster_use_event_button", true);
                ui.transform.localPosition = new Vector3(i * 30, -i * 4);
                var controller = ui.GetComponent<UiButtonControllerEventScaleModRotated>();
                controller.Background.SetActive(true);
                _stateManager.Display.SetDepthRecursively(controller.transform, 3000 - 150 * (_stepIndex + 1) - i * 20);
            }

            ArrowStarIcon.enabled = stars.Count > 0;

            // Applies the current orientation's rotation to the newly added booster buttons.
            OnOrientationChange();
        }

        public void OnOrientationChange()
        {
            foreach (var value in Events)
            {
                // Portrait rotates each booster button 90 degrees around z; landscape sets the
                // rotation back to zero.
                value.Value.localRotation = Quaternion.Euler(ScreenInfo.IsHorizontal ? Vector3.zero : new Vector3(0, 0, 90));
            }
        }
    }
}
