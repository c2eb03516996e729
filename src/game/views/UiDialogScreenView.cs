/*
 * Two-button dialog screen. Init reports its objects as ready at once and starts a vignette fade.
 * It then fills the label from the "text" parameter and builds one button at each placer, labelled
 * from "first_button" and "second_button". Clicks, and presses on the second button, are passed to
 * the public Action fields set by the caller, and a null Action makes the event do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views 
{    
    public class UiDialogScreenView : UiScreenView 
    {
        public UILabel TextLabel;

        public GameObject FirstButton;
        public GameObject SecondButton;

        public MeshRenderer Vignette;

        /// <summary>
        /// Set by the code that opens the dialog; each one is checked for null before it is
        /// invoked.
        /// </summary>
        public Action OnFirstButtonClicked;
        public Action OnSecondButtonClicked;
        public Action OnSecondButtonPressDown;

        protected override void Init()
        {
            if (OnObjectsInitialized != null)
            {
                OnObjectsInitialized();
            }

            StartCoroutine(Show(0.5f));

            TextLabel.text = GetParam<string>("text", null);

            ButtonPlacer placer = FirstButton.GetComponent<ButtonPlacer>();
            // The prefab name is built from the placer's size and type; a placer with size "big"
            // and type "green" gives "button_big_green".
            GameObject button = StateManager.Display.AddChild(FirstButton, "button_" + placer.ButtonSize + "_" + placer.ButtonType);
            UiButtonTextController controller = button.GetComponent<UiButtonTextController>();
            controller.Init(StateManager, placer);
            controller.TextLabel.text = GetParam<string>("first_button", null);
            UIEventListener.Get(button).onClickCustom += OnFirstClicked;

            placer = SecondButton.GetComponent<ButtonPlacer>();
            button = StateManager.Display.AddChild(SecondButton, "button_" + placer.ButtonSize + "_" + placer.ButtonType);
            controller = button.GetComponent<UiButtonTextController>();
            controller.Init(StateManager, placer);
            controller.TextLabel.text = GetParam<string>("second_button", null);
            UIEventListener.Get(button).onClickCustom += OnSecondClicked;
            // The second button reports both clicks and presses, through separate callbacks.
            UIEventListener.Get(button).onPress += OnSecondPressDown;
        }

        private void OnSecondPressDown(GameObject go, bool state)
        {
            // onPress fires with true on press and false on release; only the press is passed on.
            if (state && OnSecondButtonPressDown != null)
            {
                OnSecondButtonPressDown();
            }
        }

        private void OnFirstClicked(GameObject go)
        {
            if (OnFirstButtonClicked != null)
            {
                OnFirstButtonClicked();
            }
        }

        private void OnSecondClicked(GameObject go)
        {
            if(OnSecondButtonClicked != null)
            {
                OnSecondButtonClicked();
            }
        }

        /// <summary>
        /// Lowers the vignette power from 300 toward 150 over fadeTime, once per frame. With
        /// fadeTime 0.5 and 0.25 s left, the value is (0.5 + 0.5 × 0.5) × 300 = 225. The loop stops
        /// once the remaining time reaches zero, so the last value set is just above 150.
        /// </summary>
        private IEnumerator Show(float fadeTime)
        {
            var vigneteRenderer = Vignette;
            var fadeAmount = fadeTime;
            while (fadeAmount > 0)
            {
                vigneteRenderer.material.SetFloat("_VignettePower", (0.5f + fadeAmount / fadeTime * 0.5f) * 300f);
                fadeAmount -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
