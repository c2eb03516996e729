/*
 * Builds the settings panel's three buttons, for a social service, a platform service and support,
 * and keeps the two connect buttons in step with the services' connection state. Init must run
 * first: it takes the StateManager, builds the buttons and shows the panel. A connect click opens
 * a loader and starts a bind or unbind, and two flags let the loader close even when the service
 * answers before the loader's OnShow. If the app resumes while a login is pending, a two-second
 * timer closes the loader unless the login callback disposes it first.
 */
using UnityEngine;
using Assets.game.Components;
using Assets.game.views.Buttons;
using Assets.game.Components.SocialAuth;

namespace Assets.game.views.Settings
{
    public class UISettingsButtonController : MonoBehaviour
    {
        public UILabel TitleLabel;
        public UIWidget SocialConnectButtonPlacer;
        public UIWidget PlatformConnectButtonPlacer;
        public UIWidget SupportButtonPlacer;
        protected Assets.game.stateManager.StateManager StateManager;

        private UiButtonTextController _supportButtonView;
        private UiButtonTextController _socialConnectButtonView;
        private UiButtonTextController _platformConnectButtonView;
        /// <summary>
        /// Guards OnBindComplete and LoggedSocial so callbacks arriving after DestroyController do
        /// nothing.
        /// </summary>
        protected bool _isInitialized;
        protected ISocialService SocialService;
        protected ISocialService PlatformService;
        private UiDialogController _dialogLoader;
        private Timer _timerDialog;
        /// <summary>
        /// True from the start of a login until LoggedSocial or the resume fallback clears it.
        /// </summary>
        private bool _isLogging;
        /// <summary>
        /// Asks LoadingProgressShow to close a loader whose bind finished before it was shown;
        /// _isShowLoadedDialog records that OnShow has already fired.
        /// </summary>
        private bool _hideLoadedDialog;
        private bool _isShowLoadedDialog;

        /// <summary>
        /// Must be called before any other member, since the buttons need StateManager and both
        /// services.
        /// </summary>
        public void Init(Assets.game.stateManager.StateManager stateManager)
        {
            StateManager = stateManager;
            SocialService = StateManager.SocialServices.SocialService;
            PlatformService = StateManager.SocialServices.PlatfromService;
            InitButtons();
            _isInitialized = true;
            SetActiveController(true);
        }

        /// <summary>
        /// Each button prefab is chosen by a name built from its placer's size and type; the
        /// connect buttons take their service's icon.
        /// </summary>
        protected virtual void InitButtons()
        {
            if (TitleLabel != null)
            {
                TitleLabel.text = string.Format(Localization.Get("ui-settings-saveprogress"), SocialService.DisplayName, PlatformService.DisplayName);
            }

            var bp = SocialConnectButtonPlacer.GetComponent<ButtonPlacer>();
            bp.IconName = SocialService.IconName;
            _socialConnectButtonView = StateManager.Display.AddChild(SocialConnectButtonPlacer.gameObject, "button_" + bp.ButtonSize + "_" + bp.ButtonType).GetComponent<UiButtonTextController>();
            _socialConnectButtonView.Init(StateManager, bp);
            UIEventListener.Get(_socialConnectButtonView.gameObject).onClickCustom += OnSocialConnectClicked;

            bp = PlatformConnectButtonPlacer.GetComponent<ButtonPlacer>();
            bp.IconName = PlatformService.IconName;
            _platformConnectButtonView = StateManager.Display.AddChild(PlatformConnectButtonPlacer.gameObject, "button_" + bp.ButtonSize + "_" + bp.ButtonType).GetComponent<UiButtonTextController>();
            _platformConnectButtonView.Init(StateManager, bp);
            _platformConnectButtonView.TextLabel.text = Localization.Get("ui-connect");
            UIEventListener.Get(_platformConnectButtonView.gameObject).onClickCustom += OnPlatformConnectClicked;

            bp = SupportButtonPlacer.GetComponent<ButtonPlacer>();
            _supportButtonView = StateManager.Display.AddChild(SupportButtonPlacer.gameObject, "button_" + bp.ButtonSize + "_" + bp.ButtonType, true).GetComponent<UiButtonTextController>();
            _supportButtonView.Init(StateManager, bp);
            _supportButtonView.TextLabel.text = Localization.Get("ui-settings-support");
            UIEventListener.Get(_supportButtonView.gameObject).onClickCustom += OnSupportClicked;
            ChangeStateButtons();
        }

        /// <summary>
        /// Refreshes label texts only; colors and the platform button's visibility are left to
        /// ChangeStateButtons.
        /// </summary>
        public virtual void UpdateView()
        {
            _supportButtonView.TextLabel.text = Localization.Get("ui-settings-support");
            _socialConnectButtonView.TextLabel.text = StateManager.SocialServices.SocialService.IsConnected() ? Localization.Get("ui-disconnect") : Localization.Get("ui-connect");
            _platformConnectButtonView.TextLabel.text = StateManager.SocialServices.PlatfromService.IsConnected() ? Localization.Get("ui-disconnect") : Localization.Get("ui-connect");
        }

        /// <summary>
        /// Skips any button that has not been built.
        /// </summary>
        protected virtual void ChangeStateButtons()
        {
            if (_socialConnectButtonView != null)
            {
                // When connected, this shows a red Disconnect button; otherwise it shows a purple
                // Connect button.
                _socialConnectButtonView.ChangeState(StateManager.SocialServices.SocialService.IsConnected() ? ButtonColor.RedColor : ButtonColor.PurpleColor);
                _socialConnectButtonView.TextLabel.text = StateManager.SocialServices.SocialService.IsConnected() ? Localization.Get("ui-disconnect") : Localization.Get("ui-connect");
            }
            if (_platformConnectButtonView != null)
            {
                _platformConnectButtonView.ChangeState(StateManager.SocialServices.PlatfromService.IsConnected() ? ButtonColor.RedColor : ButtonColor.PurpleColor);

                // A connected platform hides its button, so the platform cannot be unbound from
                // this panel.
                if (StateManager.SocialServices.PlatfromService.IsConnected())
                {
                    _platformConnectButtonView.gameObject.SetActive(false);
                }
                else
                {
                    _platformConnectButtonView.gameObject.SetActive(true);
                    _platformConnectButtonView.TextLabel.text = Localization.Get("ui-connect");
                }
            }
        }

        private void OnBindComplete(bool obj)
        {
            if (_isInitialized)
            {
                // If the loader has not shown yet, this flag makes LoadingProgressShow close it
                // when it does.
                _hideLoadedDialog = !_isShowLoadedDialog;
                if (_dialogLoader != null)
                {
                    _dialogLoader.Hide();
                }
                ChangeStateButtons();
            }
        }

        /// <summary>
        /// Unbinds when connected and logs in otherwise; either way, OnBindComplete closes the
        /// loader and restyles the buttons.
        /// </summary>
        private void OnPlatformConnectClicked(GameObject go)
        {
            _isShowLoadedDialog = false;
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");

            _dialogLoader.OnShow += LoadingProgressShow;
            if (PlatformService.IsConnected())
            {
                PlatformService.UnbindService(OnBindComplete);
            }
            else
            {
                _isLogging = true;
                PlatformService.BindAndLogin(true, LoggedSocial, OnBindComplete);
            }
        }

        private void OnSocialConnectClicked(GameObject go)
        {
            // When the service reports that it cannot log in, nothing happens, and no loader is
            // shown.
            if (SocialService.IsCanLogin())
            {
                _isShowLoadedDialog = false;
                _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");

                _dialogLoader.OnShow += LoadingProgressShow;
                if (SocialService.IsConnected())
                {
                    SocialService.UnbindService(OnBindComplete);
                }
                else
                {
                    _isLogging = true;
                    SocialService.BindAndLogin(true, LoggedSocial, OnBindComplete);
                }
            }
        }

        /// <summary>
        /// Runs when the loader finishes showing. Example: if the bind ended first,
        /// _hideLoadedDialog is true, so the loader is hidden here and the flag reset; if OnShow
        /// comes first, _isShowLoadedDialog becomes true and OnBindComplete later hides the loader
        /// directly.
        /// </summary>
        private void LoadingProgressShow()
        {
            _isShowLoadedDialog = !_hideLoadedDialog;
            if (_hideLoadedDialog)
            {
                _hideLoadedDialog = false;
                if (_dialogLoader != null) _dialogLoader.Hide();
            }
        }

        /// <summary>
        /// The login has reported back, so the resume fallback timer is no longer needed.
        /// </summary>
        private void LoggedSocial(bool b)
        {
            if (_isInitialized)
            {
                _isLogging = false;
                if (_timerDialog != null)
                {
                    _timerDialog.Dispose();
                }
            }
        }

        /// <summary>
        /// Unity calls this on pause and on resume; resuming with a login still pending starts the
        /// fallback timer.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (!paused && _isLogging)
            {
                _timerDialog = Timer.Create(2f, OnDisableProgressDialog, true);
            }
        }

        /// <summary>
        /// Fallback when no login result arrives within two seconds of resuming: ends the logging
        /// state and closes the loader, or marks it to close once it shows.
        /// </summary>
        private void OnDisableProgressDialog()
        {
            _isLogging = false;
            _hideLoadedDialog = !_isShowLoadedDialog;
            if (_dialogLoader != null) _dialogLoader.Hide();
        }

        /// <summary>
        /// The support page address is the configured base with the service Uid appended.
        /// </summary>
        private void OnSupportClicked(GameObject go)
        {
            Application.OpenURL(StateManager.Config.SupportUrl + StateManager.Config.Service.Uid);
        }

        /// <summary>
        /// Restyles the buttons before toggling the panel, so it appears in the current connection
        /// state.
        /// </summary>
        public void SetActiveController(bool active)
        {
            ChangeStateButtons();
            gameObject.SetActive(active);
        }

        /// <summary>
        /// Detaches the loader's OnShow handler and drops both services; setting _isInitialized to
        /// false turns pending callbacks into no-ops.
        /// </summary>
        public virtual void DestroyController()
        {

            _isInitialized = false;

            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
                _dialogLoader.OnShow -= LoadingProgressShow;
            }
            SocialService = null;
            PlatformService = null;
        }
    }
}
