/*
 * Runs named scripted actions on one UI GameObject. An action is an ordered list of step
 * dictionaries. StartAction walks them in a coroutine hosted by the player MonoBehaviour. Each
 * step sets a busy flag, applies every key it recognises and waits until the flag clears. Timed
 * alpha fades leave the flag set and clear it from ChangeAlpha when they end, so later steps wait
 * for the fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.game.logger;
using UnityEngine;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using Assets.game.modelsView.ui_scenarios;

namespace Assets.game.views.UiScenario
{
    public class UiScenarioButton
    {
        /// <summary>
        /// Shared between StartAction and ChangeAlpha: every handled branch clears it, except the
        /// timed fades, which clear it when done.
        /// </summary>
        private bool _stepActionInProgress;
        private ScenarioActions _actions;
        private GameObject _gameObject;
        private UIWidget _widget;
        private BoxCollider _collider;
        private UiScenarioPlayer _player;

		public bool ActionInProgress { get;  private set; }

        public UiScenarioButton(GameObject gameObject, ScenarioActions actions, UiScenarioPlayer player)
        {
            _player = player;
            _actions = actions;
            _gameObject = gameObject;
            _widget = _gameObject.GetComponent<UIWidget>();
            _collider = _gameObject.GetComponent<BoxCollider>();
            _stepActionInProgress = false;
            ActionInProgress = false;
        }

        public GameObject GetGameObject()
        {
            return _gameObject;
        }

        public void Action(string actionId)
        {
            ActionInProgress = true;
            if (_actions.Exist(actionId))
            {
                // This class is not a MonoBehaviour, so its coroutines run on the player
                // component.
                _player.StartCoroutine(StartAction(actionId));
            }
            else
            {
                GameLogger.LogError("Actions doesnt contains " + actionId);
            }
        }

        private IEnumerator StartAction(string actionId)
        {
            // One step can carry several keys, handled in this order: game_object, grid,
            // animation, widget, then button_fly_from_center.
            foreach (Dictionary<string, string> stepData in _actions[actionId].Steps)
            {
                _stepActionInProgress = true;
                //Game object actions
                if (stepData.ContainsKey("game_object"))
                {
                    if (stepData["game_object"] == "active_true")
                    {
                        _gameObject.SetActive(true);
                        _stepActionInProgress = false;
                    }
                    else if (stepData["game_object"] == "active_false")
                    {
                        _gameObject.SetActive(false);
                        _stepActionInProgress = false;
                    }
                    else
                    {
                        _stepActionInProgress = false;
                    }
                }

                if (stepData.ContainsKey("grid") == true)
                {
                    UIGrid grid = _gameObject.GetComponent<UIGrid>();
                    if (stepData["grid"] == "reposition")
                    {
                        // The grid repositions after waiting for the end of the frame rather than
                        // immediately.
                        yield return new WaitForEndOfFrame();
                        grid.Reposition();
                    }
                    _stepActionInProgress = false;
                }

                if (stepData.ContainsKey("animation") == true)
                {
                    Animator animator = _gameObject.GetComponent<Animator>();
                    if (animator)
                    {
                        // The animation value is used as the trigger name; with no Animator the
                        // step just completes.
                        animator.SetTrigger(stepData["animation"]);
                    }
                    _stepActionInProgress = false;
                }

                if (stepData.ContainsKey("widget"))
                {
                    if (stepData["widget"] == "alpha_0")
                    {
                        _widget.alpha = 0f;
                        _stepActionInProgress = false;
                    }
                    else if (stepData["widget"] == "alpha_1")
                    {
                        _widget.alpha = 1f;
                        _stepActionInProgress = false;
                    }
                    else if (stepData["widget"] == "alpha_1_0")
                    {
                        // "time" is parsed with Convert.ToSingle and the flag stays set, so the
                        // loop below waits for ChangeAlpha to finish.
                        _player.StartCoroutine(ChangeAlpha(1f, 0f, Convert.ToSingle(stepData["time"]), _widget));
                    }
                    else if (stepData["widget"] == "alpha_0_1")
                    {
                        _player.StartCoroutine(ChangeAlpha(0f, 1f, Convert.ToSingle(stepData["time"]), _widget));
                    }
                    else
                    {
                        _stepActionInProgress = false;
                    }
                }

                if (stepData.ContainsKey("button_fly_from_center"))
                {
                    SplineAnimation animator = _gameObject.GetComponent<SplineAnimation>();
                    if (animator)
                    {
                        // The screen centre is turned into world space through the UI camera and
                        // then into the parent's local space, so the spline starts from
                        // mid-screen.
                        Vector3 from = _player.StateManager.Display.UIMainCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f));
                        from = _gameObject.transform.parent.InverseTransformPoint(from);
                        _gameObject.transform.localPosition = from;
                        animator.From = from;
                        _gameObject.SetActive(true);
                        animator.Play();

                        // The next step waits for the spline's delay plus duration.
                        yield return new WaitForSeconds(animator.Delay + animator.Duration);
                    }
                    _stepActionInProgress = false;
                }

                // Only a running fade keeps the flag set at this point; the loop polls once per
                // frame.
                while (_stepActionInProgress)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        private IEnumerator ChangeAlpha(float startValue, float endValue, float time, UIWidget widget)
        {
            float currentTime = 0f;
            // The alpha is lerped by elapsed/time. A 1-to-0 fade over 0.5 s at 0.1 s frames gives
            // 1, 0.8, 0.6 and so on as elapsed grows.
            while (currentTime <= time)
            {
                widget.alpha = Mathf.Lerp(startValue, endValue, currentTime / time);
                currentTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _stepActionInProgress = false;

        }

    }
}
