/*
 * Builds the replay's step strip and animates its fill as the replay moves forward. Init counts
 * the "move" events to size the strip and makes one step widget per step. It gives each step the
 * names of the events that came before the next move, then lays the widgets out along the progress
 * bar. UpdateStep sets a new fill target, and Update moves the bar toward it each frame. Init must
 * run before UpdateStep, because Init sets _maxStep.
 */
using System;
using System.Collections.Generic;
using Assets.game.stateManager;
using Assets.game.views.Field;
using Assets.game.views.Widgets;
using UnityEngine;
using UniLinq;

namespace Assets.game.Components
{
    /// <summary>
    /// Класс отвечающий за прогресс ход в повторе и вывод эвентов по прогрессу
    /// </summary>
    public class ReplayProgressController : MonoBehaviour
    {
        public UISpriteProgress ProgressBar;
        public UIGrid GridSteps;
        public GameObject StepPrefab;
        private StateManager _stateManager;
        private FieldView _fieldView;
        private List<List<string>> _replayTimeline = new List<List<string>>();
        private int _maxStep;
        private float _fillAmmount;
        private float _fillAmmountCurrent;
        private Dictionary<int, UiReplayStepView> _replaySteps = new Dictionary<int, UiReplayStepView>();
        private float _deltaStep;

        public void Init(StateManager stateManager, FieldView fieldView, List<object> replay)
        {
            _stateManager = stateManager;
            _fieldView = fieldView;
			_maxStep = 0;

            foreach (Dictionary<string, object> anEvent in replay.Cast<Dictionary<string, object>>())
            {
                // An event's kind is the key of its first entry, and only "move" entries count as
                // steps.
                if (anEvent.First().Key == "move")
                {
                    _maxStep++;
                }
            }
			// The field model's step count is used when it is larger, so the strip never has fewer
			// steps than the model.
			_maxStep = Mathf.Max(fieldView.Model.Steps, _maxStep);

			GridSteps.sorting = UIGrid.Sorting.Alphabetic;

            for (int i = 0; i <= _maxStep; i++)
            {
                GameObject newGO = NGUITools.AddChild(GridSteps.gameObject, StepPrefab);
                newGO.SetActive(true);
                // Names count down while indexes count up, so alphabetic sorting puts the highest
                // step first: with _maxStep 3, index 0 is named step_003 and index 3 is named
                // step_000.
                newGO.name = string.Format("step_{0:000}", _maxStep - i);
                var step = newGO.GetComponent<UiReplayStepView>();
                step.Init(_stateManager, i);
                // The first and last steps show no separator.
                step.SeparatorIcon.enabled = i != 0 && i != _maxStep;
                _replaySteps[i] = step;
            }

            int currentStep = 0;
            List<string> eveentsOfStep = new List<string>();
            foreach (object item in replay)
            {
                Dictionary<string, object> anEvent = (Dictionary<string, object>)item;
                KeyValuePair<string, object> ev = anEvent.First();
                // Each move closes the current step: the events gathered since the previous move
                // go to that step, and gathering starts again for the next one. Events before the
                // first move land on step 0. currentStep never goes past the move count, which is
                // at most _maxStep, so the lookup finds a widget.
                if (ev.Key == "move")
                {
                    _replaySteps[currentStep].AddEvents(eveentsOfStep);
                    eveentsOfStep.Clear();
                    currentStep++;
                    continue;
                }

                eveentsOfStep.Add(ev.Key);
            }

            // Events after the last move belong to the last step reached.
            if (eveentsOfStep.Count > 0)
            {
                _replaySteps[currentStep].AddEvents(eveentsOfStep);
            }

            // Spreads the _maxStep gaps between the _maxStep + 1 cells over the bar's length, so a
            // bar 300 long with 10 steps puts cells 30 apart.
            GridSteps.cellHeight = (float) ProgressBar.Length/_maxStep;
            GridSteps.repositionNow = true;
            GridSteps.enabled = true;
            GridSteps.Reposition();
        }

        public void UpdateStep(int current)
        {
            // The target fill is the share of steps done. _deltaStep is the rate per second that
            // closes the gap in half a second, so going from 0.2 to 0.6 gives 0.8 per second.
            _fillAmmount = (float) current/_maxStep;
            _deltaStep = ((_fillAmmount - _fillAmmountCurrent)/0.5f);
        }

        public void OnChangeOrientation(GameObject parent)
        {
            // Passing false keeps the local position, rotation and scale, so the strip keeps its
            // layout under the new parent.
            transform.SetParent(parent.transform, false);
            foreach (var step in _replaySteps)
            {
                step.Value.OnOrientationChange();
            }
        }
		private void Update(){
			// Exact equality can be reached because the bar snaps to the target once the next step
			// would pass it.
			if (_fillAmmount == _fillAmmountCurrent)
				return;
			float dTime = Time.deltaTime;
			// When the target is below the current fill, the rate is negative and this check
			// already holds, so the bar jumps back at once instead of sliding.
			if (_deltaStep * dTime + _fillAmmountCurrent > _fillAmmount){
				_fillAmmountCurrent = _fillAmmount;
			} else {
				_fillAmmountCurrent += _deltaStep * dTime;
			}
			ProgressBar.Progress = _fillAmmountCurrent;
		}
    }
}
