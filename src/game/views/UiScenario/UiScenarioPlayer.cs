/*
 * Links scenario element ids to UiScenarioButton wrappers and plays scenario steps on them.
 * LinkButton registers an id only when the screen's Buttons, Panels or Widgets list contains it,
 * and ignores any other id. PlayStep looks up a step and sends each entry's action id to the
 * linked element with that key, skipping unlinked keys. Init must come first, since both calls
 * read StateManager and the stored ids.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.game.stateManager;
using Assets.game.modelsView.ui_scenarios;

namespace Assets.game.views.UiScenario
{
    public class UiScenarioPlayer : MonoBehaviour 
    {
        /// <summary>
        /// Left internal so the buttons can reach the UI camera through it.
        /// </summary>
        internal StateManager StateManager;
        private string _screenId;
        private string _scenarioId;

        private Dictionary<string, UiScenarioButton> _buttonsDict = new Dictionary<string, UiScenarioButton>();

        public void Init(StateManager stateManager, string screenId, string scenarioId)
        {
            StateManager = stateManager;
            _screenId = screenId;
            _scenarioId = scenarioId;
        }

        public void LinkButton(string buttonId, GameObject GO)
        {
            ScreenView screenView = StateManager.Views.UiScenariosView.Screens[_screenId];
            if (screenView.Buttons.Contains(buttonId))
            {
                UiScenarioButton uiButton = new UiScenarioButton(GO, StateManager.Views.UiScenariosView.Actions, this);
                // Linking the same id again replaces the earlier wrapper.
                _buttonsDict[buttonId] = uiButton;
            }
            else if (screenView.Panels.Contains(buttonId))
            {
                UiScenarioButton uiButton = new UiScenarioButton(GO, StateManager.Views.UiScenariosView.Actions, this);
                _buttonsDict[buttonId] = uiButton;
            }
            else if (screenView.Widgets.Contains(buttonId))
            {
                UiScenarioButton uiButton = new UiScenarioButton(GO, StateManager.Views.UiScenariosView.Actions, this);
                _buttonsDict[buttonId] = uiButton;
            }
        }

        public GameObject GetLinkedButton(string buttonId)
        {
            if (_buttonsDict.ContainsKey(buttonId))
            {
                return _buttonsDict[buttonId].GetGameObject();
            }
            return null;
        }

        public void PlayStep(string stepId)
        {
            // A step maps element ids to action ids in the shared actions table.
            ScenarioSteps step = StateManager.Views.UiScenariosView.Scenarios[_scenarioId][stepId];

            foreach (KeyValuePair<string, string> ev in step.Steps)
            {
                if (_buttonsDict.ContainsKey(ev.Key))
                {
                    _buttonsDict[ev.Key].Action(ev.Value);
                }
            }
        }


        void OnDestroy()
        {
            StateManager = null;
            List<string> keys = new List<string>(_buttonsDict.Keys);

            foreach (var key in keys)
            {
                _buttonsDict[key] = null;
            }

        }
    }
}
