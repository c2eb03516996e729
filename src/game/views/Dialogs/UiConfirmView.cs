/*
 * Two-button confirmation dialog whose look and texts come from dialog parameters, each with a
 * default. Init reads those parameters, sets the title and question, and builds both buttons into
 * their placers. With onlyYesButton set, it hides the no placer and centres the yes placer. The
 * yes, no and close buttons share one pattern: the first click locks the others, reports
 * OnConfirmed with true or false, and hides the dialog unless hideOnClick was false.
 */
using Assets.game.Components;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UiConfirmView : UiDialogController
	{
		public UILabel QuestionLabel;
		public GameObject YesButtonPlacer;
		public GameObject NoButtonPlacer;
		private ButtonColor _yesButtonColor;
		private ButtonColor _noButtonColor;
		private string _yesButtonText;
        private string _noButtonText;
        /// <summary>
        /// When true, the yes button is built in NoButtonPlacer and the no button in
        /// YesButtonPlacer.
        /// </summary>
        private bool _isReversePosition;
        private bool _hideOnClick;
        /// <summary>
        /// Set by the first click and never cleared, so each dialog reports only one answer, even
        /// when hideOnClick keeps it open.
        /// </summary>
        private bool _buttonDisabled;

		protected override void Init()
		{
            base.Init();

            _isReversePosition = GetParam<bool>("isReversePosition", false);
            _yesButtonColor = GetParam<ButtonColor>("yesButtonColor", ButtonColor.None);
            _noButtonColor = GetParam<ButtonColor>("noButtonColor", ButtonColor.None);
            _hideOnClick = GetParam<bool>("hideOnClick", true);
            _yesButtonText = GetParam<string>("yesButtonText", "ui-yes");
            _noButtonText = GetParam<string>("noButtonText", "ui-no");


            // Falls back to the key "warning", which is passed through Localization like any other
            // title.
            DialogBackground.TitleLabel.text = Localization.Get(GetParam<string>("title", "warning"));

			string text = GetParam<string>("text", string.Empty);
			// An empty or missing text leaves the label blank instead of localizing an empty key.
			QuestionLabel.text = !string.IsNullOrEmpty(text) ? Localization.Get(text) : string.Empty;

			PriorityLevel = 1;

			InitButtons();

			// Hides the no placer and moves the yes placer to its parent's origin.
			if (GetParam<bool>("onlyYesButton", false))
			{
				NoButtonPlacer.SetActive(false);
				YesButtonPlacer.transform.localPosition = Vector3.zero;
			}
		}

		private void InitButtons()
		{
			ButtonPlacer yesButtonPlacer = !_isReversePosition ? YesButtonPlacer.GetComponent<ButtonPlacer>() : NoButtonPlacer.GetComponent<ButtonPlacer>();
			ButtonPlacer noButtonPlacer = !_isReversePosition ? NoButtonPlacer.GetComponent<ButtonPlacer>() : YesButtonPlacer.GetComponent<ButtonPlacer>();

			// The prefab name is built from the placer's settings as "button_" + ButtonSize + "_"
			// + ButtonType.
			GameObject okButton = StateManager.Display.AddChild(yesButtonPlacer.gameObject, "button_" + yesButtonPlacer.ButtonSize + "_" + yesButtonPlacer.ButtonType);
			UiButtonTextController okController = okButton.GetComponent<UiButtonTextController>();
            okController.Init(StateManager, yesButtonPlacer);
			if (_yesButtonColor != ButtonColor.None) okController.ChangeState(_yesButtonColor);
			okController.TextLabel.text = Localization.Get(_yesButtonText);

            UIEventListener.Get(okButton).onClickCustom += OnOkClick;

			GameObject noButton = StateManager.Display.AddChild(noButtonPlacer.gameObject, "button_" + noButtonPlacer.ButtonSize + "_" + noButtonPlacer.ButtonType);
			// The okController variable is reused here for the no button's controller.
			okController = noButton.GetComponent<UiButtonTextController>();
            okController.Init(StateManager, noButtonPlacer);
			if (_noButtonColor != ButtonColor.None) okController.ChangeState(_noButtonColor);
			okController.TextLabel.text = Localization.Get(_noButtonText);

			UIEventListener.Get(noButton).onClickCustom += OnCancelClick;
		}

		public void OnOkClick(GameObject go)
        {
            if (_buttonDisabled) return;

            _buttonDisabled = true;

			if (OnConfirmed != null)
				OnConfirmed(true);
            if (_hideOnClick)
                Hide();
		}

		public void OnCancelClick(GameObject go)
        {
            if (_buttonDisabled) return;

            _buttonDisabled = true;

			if (OnConfirmed != null)
				OnConfirmed(false);
            if (_hideOnClick)
                Hide();
		}

        /// <summary>
        /// Closing the dialog counts as a no answer and is locked by the same flag.
        /// </summary>
        public override void OnCloseClicked (GameObject go)
        {
            if (_buttonDisabled) return;

            _buttonDisabled = true;

            if (OnConfirmed != null)
                OnConfirmed(false);
            if (_hideOnClick)
                Hide();
        }
	}
}
