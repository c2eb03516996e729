/*
 * Manages the settings panel. Init places the settings button prefab under its placer and
 * initializes both its button controller and its settings behavior, while Show and ToggleOnOff set
 * whether the panel object is active.
 */
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using NGUITools = NGUITools;

namespace Assets.game.views.Dialogs
{
    using UnityEngine;

    public class UiSettingsPanel : MonoBehaviour
    {
        public GameObject PanelGameObject;

        public GameObject FullscreenButtonPlacer;
        public GameObject SettingButtonPlacer;

        private StateManager _stateManager;

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;

            InitButtons();
        }

        private void InitButtons()
        {
            var settingButton = _stateManager.Display.AddChild(SettingButtonPlacer, "settings_button", false);
            // The button controller is initialized with no placer, unlike the dialog buttons that
            // pass a ButtonPlacer.
            settingButton.GetComponent<UiButtonController>().Init(_stateManager, null);
            settingButton.GetComponent<UiSettingsButton>().Init(_stateManager);
        }

        public void Show(bool show)
        {
            PanelGameObject.SetActive(show);
        }

        public void ToggleOnOff()
        {
            // Flips the active state, and Show then applies that same new state again, so the net
            // effect is a single toggle.
            PanelGameObject.SetActive(!PanelGameObject.activeSelf);
            Show(PanelGameObject.activeSelf);
        }
    }
}
