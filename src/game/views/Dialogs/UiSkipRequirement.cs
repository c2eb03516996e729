/*
 * Runs a dialog that offers to skip a requirement for a resource cost, driven by a dialog model
 * that has to be an IDynamicResourceDialogModel. Init reads the params, builds the skip button,
 * fills in the texts and subscribes to the model's confirm and color events. A click calls the
 * model's OnConfirm; the model reports back through OnConfirmedAction, which is handled 0.1 s
 * later. On success the model is destroyed, true is reported and the dialog hides; on failure the
 * button unlocks. While unlocked and shown, FixedUpdate keeps the cost and description current,
 * and _buttonLock stops clicks or closes from overlapping.
 */
using Assets.game.Components;
using Assets.game.modelsView.content;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Buttons;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiSkipRequirement : UiDialogController
    {
        public UILabel DescriptionLabel;
        public GameObject SkipButtonPlacer;

        private int _neededResourceAmount;
        private ContentView _neededResourceContentView;
        private UiButtonIconTextController _controller;

        private Dictionary<string, object> _modelParams;

        private bool _buttonLock;

        protected override void Init()
        {
            base.Init();

            // The params are read first because InitButtons and InitParams both index into them,
            // and InitButtons runs before InitParams since InitParams writes to _controller.
            _modelParams = DialogModel.GetParams();

            InitButtons();
            InitParams();

            var dynamicResourceDialogModel = (IDynamicResourceDialogModel)DialogModel;
            dynamicResourceDialogModel.OnConfirmedAction += OnActionConfirmed;
            dynamicResourceDialogModel.OnColorChangedAction += OnColorChanged;
        }

        private void InitButtons()
        {
            var buttonPlacer = SkipButtonPlacer.GetComponent<ButtonPlacer>();
            // The cost icon's content view is stored per button size, under
            // "neededResourceContentView_" plus the placer's ButtonSize.
            _neededResourceContentView = (ContentView)_modelParams["neededResourceContentView_" + buttonPlacer.ButtonSize];

            var button = StateManager.Display.AddChild(SkipButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            _controller = button.GetComponent<UiButtonIconTextController>();
            _controller.Init(StateManager, buttonPlacer);

            UIEventListener.Get(_controller.gameObject).onClickCustom += OnSkipClick;
        }

        private void InitParams()
        {
            DialogBackground.TitleLabel.text = (string)_modelParams["title"];
            DescriptionLabel.text = (string)_modelParams["description"];

            _neededResourceAmount = (int)_modelParams["neededResourceAmount"];

            // A cost of zero or less shows the localized "free" text instead of a number.
            _controller.TextLabel.text = _neededResourceAmount <= 0
                ? Localization.Get("ui-free")
                : _neededResourceAmount.ToString();

            _controller.IconSprite.atlas = StateManager.Display.LoadAtlas(_neededResourceContentView);
            _controller.IconSprite.spriteName = _neededResourceContentView.Sprite;

            // The color is optional; without the key, the label keeps its current color.
            if (_modelParams.ContainsKey("neededResourceColor"))
            {
                _controller.TextLabel.color = (Color)_modelParams["neededResourceColor"];
            }
        }

        private void OnActionConfirmed(bool state)
        {
            StartCoroutine(DelayConfirm(state));
        }

        /// <summary>
        /// Waits 0.1 s, then refreshes the texts from the params. On success it keeps the lock set,
        /// so no later click or close can act, then destroys the model, reports true and hides; on
        /// failure it clears the lock so the player can try again.
        /// </summary>
        private IEnumerator DelayConfirm(bool state)
        {
            yield return new WaitForSeconds(0.1f);

            InitParams();

            if (state)
            {
                _buttonLock = true;

                var dynamicResourceDialogModel = (IDynamicResourceDialogModel)DialogModel;
                dynamicResourceDialogModel.Destroy();

                if (OnConfirmed != null)
                {
                    OnConfirmed(true);
                }

                Hide();
            }

            else
            {
                _buttonLock = false;
            }
        }

        /// <summary>
        /// The lock is set before OnConfirm, so repeated clicks are ignored until the model
        /// answers; only the failure path in DelayConfirm clears it.
        /// </summary>
        public void OnSkipClick(GameObject go)
        {
            if (_buttonLock)
            {
                return;
            }
            _buttonLock = true;

            var dynamicResourceDialogModel = (IDynamicResourceDialogModel)DialogModel;
            dynamicResourceDialogModel.OnConfirm();
        }

        private void OnColorChanged()
        {
            InitParams();
        }

        /// <summary>
        /// Ignored while a confirm is pending. Otherwise it locks, reports false, destroys the
        /// model and then runs the base close.
        /// </summary>
        public override void OnCloseClicked(GameObject go)
        {
            if (_buttonLock)
            {
                return;
            }
            _buttonLock = true;

            if (OnConfirmed != null)
            {
                OnConfirmed(false);
            }

            var dynamicResourceDialogModel = (IDynamicResourceDialogModel)DialogModel;
            dynamicResourceDialogModel.Destroy();

            base.OnCloseClicked(go);
        }

        /// <summary>
        /// Polls the model on every physics step for the current cost and description. The icon is
        /// hidden when the cost is zero or less. Polling stops while locked, so the text stays
        /// fixed during a pending confirm.
        /// </summary>
        private void FixedUpdate()
        {
            if (_buttonLock || !IsShow)
            {
                return;
            }

            var dynamicResourceDialogModel = (IDynamicResourceDialogModel)DialogModel;
            var amount = dynamicResourceDialogModel.GetAmount();

            _controller.TextLabel.text = amount <= 0 ? Localization.Get("ui-free") : amount.ToString();
            _controller.IconSprite.enabled = amount > 0;

            DescriptionLabel.text = dynamicResourceDialogModel.GetDescription();
        }
    }
}
