using UnityEngine;
namespace Assets.game.views.Dialogs
{
	using Assets.game.stateManager;
	using Assets.game.views.Buttons;

	public class UiCreditsView : MonoBehaviour
	{
		public UIWidget ExitButtonPlacer;
		public GameObject CreditsGameObject;

		private StateManager _stateManager;
		private UIWidget _creditsGameObjectWidget;
		private float _maxMove;
		private float _curTime;
		private float _yield = 2f;

		// 'offset' is because the CreditsGameObject of each screen is at y coordinate 1536 by default
		private float _offset;

		public void Init(StateManager stateManager)
		{
			_stateManager = stateManager;
			_creditsGameObjectWidget = CreditsGameObject.GetComponent<UIWidget>();
			_offset = CreditsGameObject.transform.localPosition.y - 1536;
			_maxMove = _creditsGameObjectWidget.height + _offset;

			InitButtons();
		}

		private void InitButtons()
		{
			ButtonPlacer buttonPlacer = ExitButtonPlacer.GetComponent<ButtonPlacer>();
			UiButtonTextController uiButton = _stateManager.Display.AddChild(ExitButtonPlacer.gameObject, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType).GetComponent<UiButtonTextController>();
			uiButton.Init(_stateManager, buttonPlacer);
			uiButton.TextLabel.text = Localization.Get("ui-return");
			UIEventListener.Get(uiButton.gameObject).onClickCustom += ExitClicked;
		}

		private void ExitClicked(GameObject go)
		{
			_stateManager.Display.ShowScreen("UIMainScreenView");
			Destroy(gameObject);
		}

		/// <summary>
		/// Height is read again each physics step, as the widget's size can change after Init.
		/// </summary>
		private void FixedUpdate()
		{
			_maxMove = _creditsGameObjectWidget.height + _offset;
		}

		private void Update()
		{
			// Stands still for about 2 seconds (_yield) before scrolling starts.
			if (_curTime <= _yield)
			{
				_curTime += Time.deltaTime;
			}
			else if (CreditsGameObject.transform.localPosition.y < _maxMove)
			{
				// Translate moves in world units, not in the widget's local units, so 0.05 per
				// second is a world-space speed.
				CreditsGameObject.transform.Translate(Vector3.up * Time.deltaTime * 0.05f);
			}
		}
	}
}
