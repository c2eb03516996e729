/*
 * Dialog that shows a localized locked-builder message and a single continue button, and closes
 * itself on the first click.
 */
using Assets.game.Components;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UiBuilderLockedView : UiDialogController
	{
		private bool _buttonLock;
		
		public GameObject ButtonPlacer;
		public UILabel Text;
		
		private Vector2 SizeIcon = new Vector2(520f, 350f);
		
		#region Init
		/// <summary>
		/// Creates the button from the ButtonPlacer's size and type, initializes it with the state
		/// manager, labels it and wires its click to OnButtonClick.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			
			this.DialogBackground.TitleLabel.text = Localization.Get("ui-dialog_unlock_buider_title");
			this.Text.text = string.Format(Localization.Get("ui-dialog_unlock_buider_text"), "36");
			
			var buttonData = ButtonPlacer.GetComponent<ButtonPlacer>();
			
			var button = StateManager.Display.AddChild(ButtonPlacer, "button_" + buttonData.ButtonSize + "_" + buttonData.ButtonType);
			
			var buttonController = button.GetComponent<UiButtonTextController>();
			buttonController.Init(StateManager, buttonData);

            buttonController.TextLabel.text = Localization.Get("ui-continue");
			
			UIEventListener.Get(button).onClickCustom += OnButtonClick;
		}
		#endregion
		
		/// <summary>
		/// The lock flag makes repeated clicks during the hide do nothing, so Hide runs at most
		/// once.
		/// </summary>
		private void OnButtonClick(GameObject go)
		{
			if (_buttonLock) {
				return;
			}
			
			_buttonLock = true;
			
			this.Hide();
		}
	}
}
