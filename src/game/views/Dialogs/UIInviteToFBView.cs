/*
 * A dialog that asks the player to connect the game's social service account and, once connected,
 * optionally post a story about it. Init fills the texts with the service's display name and shows
 * either the connect panel or the story panel depending on the current connection. It also creates
 * the connect and continue buttons. The connect button runs ConnectFb, which logs in through
 * BindAndLogin; through OnBindComplete it re-checks until connected, or closes the dialog on
 * failure. The continue button posts the story if its toggle is on, then hides the dialog.
 */
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.modelsView.comix;
using Assets.game.modelsView.social;
using Assets.game.stateManager.display;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UIInviteToFBView : UiDialogController
	{
		public GameObject FacebookConnectButtonPlacer;
		public GameObject ConnectObject;
		public UILabel ConnectionDescription;
		public GameObject StoryObject;
		public UIToggle FbStoryToggle;
		public GameObject ContinueButtonPlacer;
		
		private UiDialogController _dialogLoader;
		private Timer _timerDialog;
		private Vector2 SizeIcon = new Vector2(520, 350);
		private bool _isLogging;
		private bool _hideLoadedDialog;
		private bool _isShowLoadedDialog;
		private ISocialInfo _player;
		private ISocialService _socialService;

		protected override void Init()
		{
			base.Init();
			
			_socialService = StateManager.SocialServices.SocialService;
			DialogBackground.TitleLabel.text = string.Format(Localization.Get("ui-connect-title"), _socialService.DisplayName);
			
			ConnectionDescription.text = string.Format(Localization.Get("fb_connect_description"), _socialService.DisplayName);
			var isConnected = _socialService.IsConnected();
			ConnectObject.SetActive(!isConnected);
			// The story panel needs both a live connection and a service that allows user stories.
			StoryObject.SetActive(isConnected && _socialService.IsCanUserStory());

			ButtonPlacer 			placer 	= FacebookConnectButtonPlacer.GetComponent<ButtonPlacer>();
			UiButtonIconTextController 		button 	= StateManager.Display.AddChild(FacebookConnectButtonPlacer.gameObject, "button_" + placer.ButtonSize + "_" + placer.ButtonType).GetComponent<UiButtonIconTextController>();
			button.Init(StateManager, placer);
			button.MiddleTextLabel.text = Localization.Get("ui-connect");
			FillConnectToFbButton(button);
			UIEventListener.Get(button.gameObject).onClickCustom += ConnectToFacebook;

			// The player's social record is looked up by service type; OnContinueClicked uses it
			// as both sender and target of the story.
			_player = StateManager.AllUsers.Get(StateManager.Player.Id).Data[StateManager.SocialServices.SocialService.Type];

			FacebookConnectButtonPlacer.SetActive(true);

			placer 						= ContinueButtonPlacer.GetComponent<ButtonPlacer>();
			UiButtonTextController continueButton 		= StateManager.Display.AddChild(ContinueButtonPlacer.gameObject, "button_" + placer.ButtonSize + "_" + placer.ButtonType).GetComponent<UiButtonTextController>();
			continueButton.Init(StateManager, placer);
			continueButton.TextLabel.text = Localization.Get("ui-continue");
			UIEventListener.Get(continueButton.gameObject).onClickCustom += OnContinueClicked;
		}

		private void OnContinueClicked(GameObject go)
		{
			// Posts only when the toggle is on, using the "connect_fb_post" attachment.
			if (FbStoryToggle.value)
			{
				var attachment = StateManager.Views.SocialAttachments["connect_fb_post"];
				StateManager.SocialPostManager.CreateUserStory(_player,_player,attachment);
			}
			Hide();
		}

		private void ConnectToFacebook(GameObject go)
		{
			// _isLogging is never cleared here, so only the first click starts a login.
			if (_isLogging)
			{
				return;
			}

			_isLogging = true;
			ConnectFb();
		}

		private void ConnectFb()
		{
			// When connected, the connect panel gives way to the story panel.
			if(_socialService.IsConnected())
			{
				ConnectObject.SetActive(false);
				StoryObject.SetActive(true);
			}
			else
			{
				_socialService.BindAndLogin(true, null, OnBindComplete);
			}
		}

		private void OnBindComplete(bool completed)
		{
			// A completed bind calls ConnectFb again, which swaps the panels if the service now
			// reports connected or starts another login if it does not. A failed bind closes the
			// dialog.
			if (completed)
			{
				ConnectFb();
			}
			else
			{
				Hide();
			}
		}
	}
}
