/*
 * Shows a rate-us dialog with a row of clickable stars and one button. Init stores the show time
 * in player settings, starts a looping star animation and sends an analytics event. A star click
 * lights the stars up to its Id and remembers that Id. The button refuses to continue until a star
 * is chosen, then marks the player as rated and opens the store page only for five stars on iOS or
 * Android. When the dialog is destroyed with the "main_screen" condition, it reopens the main
 * screen with the reward and newBuildingsTalk params.
 */
using System.Collections;
using System.Collections.Generic;
using assets.framework.models.time;
using Assets.game.Components;
using Assets.game.logger;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    /// <summary>
    /// A single star: OnStarClick compares Id as the star's ordinal, and ActiveSprite is the lit
    /// overlay toggled by SetActive.
    /// </summary>
    public class UiRateUsStarController : MonoBehaviour
    {
        public int Id;
        public UISprite ActiveSprite;
        public Animation Animation;

        public bool IsActive { get; private set; }

        /// <summary>
        /// Stars start unlit.
        /// </summary>
        void Start()
        {
            ActiveSprite.enabled = false;
        }

        public void SetActive(bool isActive)
        {
            ActiveSprite.enabled = isActive;
        }

        public void PlayIdleAnimation()
        {
            Animation.Play("RateUsStar");
        }
    }

    public class UiRateUsView : game.Components.UiDialogController
    {
        public GameObject ButtonPlacer;
        public UILabel Text;
        public List<UiRateUsStarController> Stars;
        private Vector2 SizeIcon = new Vector2(520, 350);
        private string _condition = string.Empty;
        private UiDialogController _dialogLoader;
        private Timer _timerDialog;
        private bool _isLogging;
        private bool _hideLoadedDialog;
        private bool _isShowLoadedDialog;
        private game.views.Buttons.UiButtonTextController _facebookConnectButtonView;
        private Dictionary<string, int> _rewardResources;
        private bool _newBuildingTalk;
        /// <summary>
        /// Id of the last clicked star; 0 until a star is clicked, which OnButtonClick treats as no
        /// selection.
        /// </summary>
        private int _amountStarts;

        protected override void Init()
        {
            base.Init();

            _condition = GetParam<string>("condition");

            _rewardResources = GetParam<Dictionary<string, int>>("reward");

            _newBuildingTalk = GetParam<bool>("newBuildingsTalk");

            DialogBackground.TitleLabel.text = Localization.Get("ui-dialog_rate_us_title");

            var button = ButtonPlacer.GetComponent<game.views.Buttons.ButtonPlacer>();
            var go = StateManager.Display.AddChild(ButtonPlacer,
                "button_" + button.ButtonSize + "_" + button.ButtonType);
            var view = go.GetComponent<game.views.Buttons.UiButtonTextController>();
            view.Init(StateManager, button);
            view.TextLabel.text = Localization.Get("ui-dialog_rate_us_title");
            UIEventListener.Get(go).onClickCustom += OnButtonClick;

            // Records the Unix time of this showing in player settings under "last_show_rate_us".
            StateManager.Player.Settings.SetValue("last_show_rate_us", TimeValue.GetUnixTime());

            StartCoroutine(InitStars());

            GameAnalyticsManager.SendDesignEvent("View:RateUs:Show");
        }

        /// <summary>
        /// Loops forever, playing each star's idle animation in order with a pause of one sixth of
        /// its clip length, so the stars animate in a staggered wave while the dialog lives.
        /// </summary>
        private IEnumerator InitStars()
        {
            while (true)
            {
                foreach (var star in Stars)
                {
                    star.PlayIdleAnimation();
                    UIEventListener.Get(star.gameObject).onClickCustom += OnStarClick;
                    yield return new WaitForSeconds(star.Animation.clip.length / 6);
                }
            }
        }

        /// <summary>
        /// With IsActive false, as nothing in this class assigns it, clicking star 3 lights every
        /// star with Id 3 or less and dims the others, then stores 3.
        /// </summary>
        private void OnStarClick(GameObject go)
        {
            var starController = go.GetComponent<UiRateUsStarController>();
            foreach(var star in Stars)
            {
                if (star.Id <= starController.Id)
                    star.SetActive(!starController.IsActive);
                else
                    star.SetActive(starController.IsActive);
            }
            _amountStarts = starController.Id;
        }

        private void OnButtonClick(GameObject go)
        {
            // No star chosen: a red HUD hint is shown and the dialog stays open.
            if (_amountStarts == 0)
            {
                StateManager.Display.ShowHUDText(Localization.Get("ui-select_stars"), Color.red, new Vector3(100, 300, 0));
                return;
            }

            StateManager.Player.Settings.SetValue("rated", true);

            // Only a five-star rating opens the platform store URL; on any other platform nothing
            // opens, and the dialog still hides.
            if (_amountStarts == 5)
            {
                GameAnalyticsManager.SendDesignEvent("View:RateUs:RateUsClicked");
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                    Application.OpenURL(Localization.Get("ui-url_rate_us_ios"));
                else if (Application.platform == RuntimePlatform.Android)
                    Application.OpenURL(Localization.Get("ui-url_rate_us_android"));
            }

            Hide();
        }

        protected override void OnDestroyed()
        {
            // Only the "main_screen" condition reopens the main screen, passing the reward and
            // newBuildingsTalk values received in Init.
            if(!string.IsNullOrEmpty(_condition) && _condition == "main_screen")
                StateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                {
                    {"reward", _rewardResources},
                    {"newBuildingsTalk", _newBuildingTalk}
                });
        }
    }
}
