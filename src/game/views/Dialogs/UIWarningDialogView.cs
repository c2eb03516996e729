/*
 * Shows a warning dialog with a localized title and info text, no close button, and one button
 * that opens a localized app URL. Its Init sets up its own background instead of calling
 * base.Init, then marks the dialog as inited, wires the button and shows itself; InitView is the
 * public way to start this.
 */
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	using Assets.game.Components;
	using Assets.game.views.Buttons;

	public class UIWarningDialogView : UiDialogController
	{
		public UILabel InfoLabel;
		public UiDialogBackground DialogBack;
		public GameObject ButtonGo;

		public void InitView()
		{
			Init();
		}

		protected override void Init()
		{
			DialogBackground = DialogBack;
			DialogBackground.SetSize(Widget);
			HeadLabel = DialogBackground.TitleLabel;
			DialogBackground.CloseButtonPlacer.SetActive(false);
			DialogBackground.TitleLabel.text = Localization.Get("ui-warning");
			InfoLabel.text = Localization.Get("ui-old_client");
			Inited = true;
			InitButtons();
			Show();
		}

		private void InitButtons()
		{
			UIEventListener.Get(ButtonGo).onClickCustom += AcceptButtonClicked;
		}

		public void AcceptButtonClicked(GameObject go)
		{
			Application.OpenURL(Localization.Get("ui-url_app"));
		}
	}
}
