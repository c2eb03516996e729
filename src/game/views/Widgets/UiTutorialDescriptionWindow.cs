/*
 * Tutorial text window that creates its continue button from the placer's size and type. When
 * locked, the button shows the inactive color for three seconds, then takes the placer's color and
 * plays its scale tween. OnDestroy stops that pending coroutine.
 */
using System.Collections;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Widgets
{
    public class UiTutorialDescriptionWindow : MonoBehaviour
    {
        public UILabel DescriptionLabel;
        public GameObject ContinueButtonPlacer;
        public UiButtonTextController ContinueButton;
        public TweenScale ButtonTween;
        private StateManager _stateManager;
        private ButtonPlacer _placer;

        public void Init(StateManager stateManager, bool lockContinueBtn = true)
        {
            _stateManager = stateManager;
            _placer = ContinueButtonPlacer.GetComponent<ButtonPlacer>();
            // The prefab name takes the form button_<size>_<type>, built from the placer's
            // settings.
            GameObject go = _stateManager.Display.AddChild(ContinueButtonPlacer, "button_" + _placer.ButtonSize + "_" + _placer.ButtonType, true);
            ContinueButton = go.GetComponent<UiButtonTextController>();
            ContinueButton.Init(_stateManager, _placer);
            ContinueButton.TextLabel.text = Localization.Get("ui-continue");

            if (lockContinueBtn)
            {
                ContinueButton.ChangeState(ButtonColor.Inactive);
                StartCoroutine(AnimateButton());
            }
        }

        private IEnumerator AnimateButton()
        {
            yield return new WaitForSeconds(3f);
            ContinueButton.ChangeState(_placer.ButtonColor);
            ButtonTween.PlayForward();
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
