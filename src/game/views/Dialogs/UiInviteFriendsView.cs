/*
 * Invite-friends dialog that shows either an invite button or a button to connect the social
 * service, depending on the connection state. Pressing connect shows a loading dialog and starts
 * BindAndLogin. The loader is hidden when the bind completes, and on success the invite button
 * replaces the connect button. Three flags coordinate the loader's show callback, the login
 * callback and a two-second timer started on resume during login: _isLogging, _hideLoadedDialog
 * and _isShowLoadedDialog. Together they handle a hide request that arrives before the loader has
 * finished showing.
 */
using Assets.game.Components;
using Assets.game.modelsView.content;
using Assets.game.stateManager.display;
using Assets.game.views.Buttons;
using UnityEngine;


namespace Assets.game.views.Dialogs
{
	public class UiInviteFriendsView : UiDialogController
	{
		public GameObject ButtonPlacer;
		public GameObject FacebookConnectButtonPlacer;
		public UILabel Text;
		
		private UiDialogController _dialogLoader;
		private Timer _timerDialog;
		private bool _isLogging;
		private bool _hideLoadedDialog;
		private bool _isShowLoadedDialog;

		private Vector2 SizeIcon = new Vector2(520, 350);
		private UiButtonIconTextController _facebookConnectButtonView;
		private bool _facebookConnected;
		private Components.SocialAuth.ISocialService _socialService;

		protected override void Init()
		{
			base.Init();

			DialogBackground.TitleLabel.text = Localization.Get("ui-invite_friends");
			_socialService = StateManager.SocialServices.SocialService;
			
			// Treated as connected outside the editor on non-mobile platforms, so there the
			// connect button never shows.
			_facebookConnected = _socialService.IsConnected() || (!Application.isEditor && !Application.isMobilePlatform);
			
			var buttonPlacer = ButtonPlacer.GetComponent<ButtonPlacer>();
			// The prefab name comes from the placer's settings as "button_" + size + "_" + type.
			GameObject view = StateManager.Display.AddChild(ButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
			var controller = view.GetComponent<UiButtonTextController>();
			controller.Init(StateManager, buttonPlacer);
			controller.TextLabel.text = Localization.Get("ui-invite_friends");
			UIEventListener.Get(view).onClickCustom += OnButtonClick;
			
			buttonPlacer = FacebookConnectButtonPlacer.GetComponent<ButtonPlacer>();
			view = StateManager.Display.AddChild(FacebookConnectButtonPlacer.gameObject, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
			_facebookConnectButtonView = view.GetComponent<UiButtonIconTextController>();
			_facebookConnectButtonView.Init(StateManager, buttonPlacer);
			_facebookConnectButtonView.MiddleTextLabel.text = string.Format(Localization.Get("ui-connect-title"), _socialService.DisplayName);
			FillConnectToFbButton(_facebookConnectButtonView);
			UIEventListener.Get(_facebookConnectButtonView.gameObject).onClickCustom += ConnectToFacebook;

			
			// Exactly one of the two buttons is visible at a time.
			ButtonPlacer.SetActive(_facebookConnected);
			FacebookConnectButtonPlacer.SetActive(!_facebookConnected);
		}

		private void OnButtonClick(GameObject go)
		{
			_socialService.ShowInviteBox();
		}
		
		
		private void ConnectToFacebook(GameObject go)
		{
			_dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog", null);
			_dialogLoader.OnShow += LoadingProgressShow;
			
			_isLogging = true;

			_socialService.BindAndLogin(true, LoggedSocial, OnBindComplete);
		}
		
		private void LoadingProgressShow()
		{
			// If a hide was requested before the loader finished showing, it is hidden now instead
			// of being marked as shown.
			_isShowLoadedDialog = !_hideLoadedDialog;

			if (_hideLoadedDialog && _dialogLoader != null)
			{
				_dialogLoader.Hide();
			}
		}

		private void LoggedSocial(bool success)
		{
			// The login callback disposes the resume timer so that timer no longer closes the
			// loader.
			_isLogging = false;
			if (_timerDialog != null)
				_timerDialog.Dispose();
		}
		
		/// <summary>
		/// Unity calls this on pause and on resume. Resuming while a login is still pending arms a
		/// two-second timer that ends the login wait and closes the loader unless LoggedSocial
		/// disposes the timer first.
		/// </summary>
		private void OnApplicationPause(bool paused)
		{
			if (paused == false && _isLogging)
			{
				_timerDialog = Timer.Create(2f, OnDisableProgressDialog);
			}
		}
		
		private void OnDisableProgressDialog()
		{
			_isLogging = false;
			// If the loader has not reported shown yet, this flag makes LoadingProgressShow hide
			// it once its show finishes.
			_hideLoadedDialog = !_isShowLoadedDialog;

			if (_dialogLoader != null)
			{
				_dialogLoader.Hide();
			}
		}
		
		private void OnBindComplete(bool result)
		{
			_hideLoadedDialog = !_isShowLoadedDialog;
			if (_dialogLoader != null)
				_dialogLoader.Hide();
			
			// On failure the connect button stays visible, so the player can press it again.
			if (result)
			{
				ButtonPlacer.SetActive(true);
				FacebookConnectButtonPlacer.SetActive(false);
			}
		}
	}
}
