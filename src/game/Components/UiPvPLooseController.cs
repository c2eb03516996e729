/*
 * Builds and runs the defeat dialog shown after a PvP battle. Init reads the map and the earlier
 * rating from Param, adds a next button, two top-list panels (horizontal and vertical) that each
 * have an invite button and a connect button, and a random tip, then starts a coroutine that fills
 * the reward grid. Orientation changes and social connection changes switch which panel and which
 * button are visible. Social login shares three flags between the loading dialog's OnShow, the
 * login callbacks and OnApplicationPause, so the loading dialog gets hidden whichever of these
 * events arrives first. Closing the dialog or pressing next either advances the tutorial or opens
 * the main screen with the reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.pvp_maps;
using assets.framework.models.resources.staticResources;
using Assets.game.Components.SocialAuth;
using Assets.game.match3.model;
using Assets.game.modelsView.resources;
using Assets.game.stateManager.display;
using Assets.game.views;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs.topList;
using UnityEngine;

namespace Assets.game.Components
{
	public class UiPvPLooseController : UiDialogController
	{
		public GameObject   HomeButtonPlacer;
		public GameObject   TipPlacer;
		public GameObject   TopListPlacerHorizontal;
		public GameObject   TopListPlacerVertical;
		public UIGrid       GridReward;
		public UiPvpAwardView Resource;
		private Match3Map _map;
		private bool _tutorialBattle;
		private int _oldPlayerRating;

		private bool _inviteButtonlock;
		private PvpBattle _pvpBattle;
		private Dictionary<string, int> _rewardResources;
		private UiDialogController _dialogLoader;

		private UiTopListController _topControllerHorizontal;
		private UiTopListController _topControllerVertical;

		private bool _facebookConnected;
		private Timer _timerDialog;

		private ISocialService _socialService;

		/// <summary>
		/// True from the connect click until LoggedSocial or the pause timer fires;
		/// OnApplicationPause reads it.
		/// </summary>
		private bool _isLogging;
		/// <summary>
		/// Set when a login callback arrives before the loading dialog has finished showing, so
		/// LoadingProgressShow hides the dialog as soon as it appears.
		/// </summary>
		private bool _hideLoadedDialog;
		private bool _isShowLoadedDialog;

		protected override void Init()
		{
			base.Init();
			HeadLabel.text = Localization.Get ("ui-defeat");
			_map = (Match3Map) Param["Match3Map"];

			// Without this key, the rating falls back to the player's current "pvp" static
			// resource amount.
			_oldPlayerRating = Param.ContainsKey("oldPlayerRating")
				? (int) Param["oldPlayerRating"]
				: StateManager.Player.StaticResources["pvp"].Amount;

			_socialService = StateManager.SocialServices.SocialService;
			// Outside the editor on a non-mobile platform this counts as connected even with no
			// social connection, so the invite button is shown there.
			_facebookConnected = _socialService.IsConnected() || (!Application.isEditor && !Application.isMobilePlatform);

			var homeButtonPlacer = HomeButtonPlacer.GetComponent<ButtonPlacer> ();
			var homeButton = StateManager.Display.AddChild (HomeButtonPlacer, "button_"+homeButtonPlacer.ButtonSize+"_"+homeButtonPlacer.ButtonType);
			homeButton.GetComponent<UiButtonTextController> ().Init (StateManager, homeButtonPlacer);
			homeButton.GetComponent<UiButtonTextController> ().TextLabel.text = Localization.Get ("ui-next");
			UIEventListener.Get (homeButton).onClickCustom += OnOkClicked;

			var pvpBattle = StateManager.Display.CurrentScreen as UiPvPScreenView;
			_pvpBattle = pvpBattle.GetCurrentBattle ();
			// The resource reward depends on how many buildings were crushed on the map.
			_rewardResources = _pvpBattle.GetResourceAward (_map.CrushedBuildings);

			// Rewards are filled by a coroutine that waits 0.4 seconds first, so the grid stays
			// empty for that time.
			StartCoroutine (InitRewards ());

			InitRatings (TopListPlacerHorizontal, ref _topControllerHorizontal, TopListType.Horizontal);
			InitRatings (TopListPlacerVertical, ref _topControllerVertical, TopListType.Vertical);

			UpdateTopListPosition ();

			// The int overload of Random.Range excludes its upper bound, so the index is always
			// within 0..Count-1. An empty tips list would throw.
			var tipLabel = StateManager.Views.TipsListView.PvpTipsList[UnityEngine.Random.Range(0, StateManager.Views.TipsListView.PvpTipsList.Count)];
			StateManager.Display.AddChild(TipPlacer, tipLabel, false);

			if (pvpBattle.HeroTalk != null)
			{
				pvpBattle.HeroTalk.Hide();
			}
			_tutorialBattle = pvpBattle.TutorialBattle;
			// A tutorial battle returns here and never subscribes to the orientation or connection
			// events, so its layout and buttons stay as set above.
			if (pvpBattle.TutorialBattle)
			{
				return;
			}


			ScreenInfo.OnOrientationChange += OnResolutionChange;
			_socialService.OnChangeConnectionStatus += FacebookConnected;
		}

		private void InitRatings(GameObject topListPlacer, ref UiTopListController topListController, TopListType type)
		{
			topListController = StateManager.Display.AddChild(topListPlacer, type == TopListType.Horizontal ? "top_list" : "top_list_vertical" )
				.GetComponent<UiTopListController>();

			var pvpTopListView = new PvpTopListView(StateManager, topListController, new Dictionary<string, object>()
			{
				{"old_rating", _oldPlayerRating},
				{"top_list_type", type}
			});
			var buttonPlacer = topListController.InviteButtonPlacer.GetComponent<ButtonPlacer> ();
			var button = StateManager.Display.AddChild (topListController.InviteButtonPlacer,"button_"+buttonPlacer.ButtonSize+"_"+buttonPlacer.ButtonType)
				.GetComponent<UiButtonTextController>();
			button.Init (StateManager, buttonPlacer);
			button.TextLabel.text = Localization.Get ("ui-invite_friends");

			UIEventListener.Get (button.gameObject).onClickCustom += SendAll;

			var buttonPlacerConnectToFb = topListController.ConnectButtonPlacerPvp.GetComponent<ButtonPlacer> ();

			var buttonConnectToFb = StateManager.Display
				.AddChild (topListController.ConnectButtonPlacerPvp,"button_"+buttonPlacerConnectToFb.ButtonSize+"_"+buttonPlacerConnectToFb.ButtonType)
				.GetComponent<UiButtonIconTextController> ();

			buttonConnectToFb.Init (StateManager, buttonPlacerConnectToFb);
			buttonConnectToFb.MiddleTextLabel.text = string.Format(Localization.Get ("ui-connect-title"), _socialService.DisplayName);
			FillConnectToFbButton (buttonConnectToFb);

			UIEventListener.Get (buttonConnectToFb.gameObject).onClickCustom += ConnectToFacebook;

			// The connect button is shown exactly when the invite button is hidden.
			topListController.InviteButtonPlacer.SetActive (_facebookConnected);
			topListController.ConnectButtonPlacerPvp.SetActive (!topListController.InviteButtonPlacer.activeSelf);
		}

		/// <summary>
		/// Both panels are updated even though only one is active, so the hidden panel is already
		/// correct after a rotation.
		/// </summary>
		private void FacebookConnected(bool isConnected)
		{
			_topControllerHorizontal.ConnectButtonPlacerPvp.SetActive(!isConnected);
			_topControllerHorizontal.InviteButtonPlacer.SetActive(isConnected);
			_topControllerVertical.ConnectButtonPlacerPvp.SetActive(!isConnected);
			_topControllerVertical.InviteButtonPlacer.SetActive(isConnected);
		}

		private void OnResolutionChange()
		{
			UpdateTopListPosition();
		}

		private void UpdateTopListPosition()
		{
			TopListPlacerHorizontal.SetActive(ScreenInfo.IsHorizontal);
			TopListPlacerVertical.SetActive(!ScreenInfo.IsHorizontal);
			// In landscape the dialog shifts 120 units left to make room for the side list. In
			// portrait it shifts 120 units up.
			Widget.transform.localPosition = ScreenInfo.IsHorizontal ? new Vector3(-120, 0) : new Vector3(0, 120);
		}

		public void SendAll(GameObject go)
		{
			StateManager.SocialServices.SocialService.ShowInviteBox();
		}

		private void ConnectToFacebook(GameObject go)
		{
			// The loading dialog stays open until a login callback or the pause timer hides it.
			_dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
			_dialogLoader.OnShow += LoadingProgressShow;
			_isLogging = true;
			_socialService.BindAndLogin(true, LoggedSocial, OnBindFacebookComplete);
		
		}

		private void LoadingProgressShow()
		{
			// If a callback already fired before the dialog appeared, hide it now. Otherwise
			// record that the dialog is visible, so later callbacks leave _hideLoadedDialog false
			// and just call Hide.
			_isShowLoadedDialog = !_hideLoadedDialog;
			if (_hideLoadedDialog && _dialogLoader != null)
			{
				_dialogLoader.Hide();
			}
		}

		private void LoggedSocial(bool b)
		{
			_isLogging = false;

			if (_timerDialog != null)
			{
				_timerDialog.Dispose();
			}
		}

		/// <summary>
		/// Unity calls this when the app is paused and resumed. Resuming while login is still
		/// pending starts a 2-second timer that closes the loading dialog. LoggedSocial disposes
		/// that timer if login reports back first.
		/// </summary>
		private void OnApplicationPause(bool paused)
		{
			if (!paused && _isLogging)
			{
				_timerDialog = Timer.Create(2f, OnDisableProgressDialog, true);
			}
		}

		private void OnDisableProgressDialog()
		{
			_hideLoadedDialog = !_isShowLoadedDialog;
			_isLogging = false;

			if (_dialogLoader != null)
			{
				_dialogLoader.Hide();
			}
		}

		private void OnBindFacebookComplete(bool obj)
		{
			_hideLoadedDialog = !_isShowLoadedDialog;
			if (_dialogLoader != null)
			{
				_dialogLoader.Hide();
			}
			if (obj)
			{
				FacebookConnected(true);
			}
		}

		IEnumerator InitRewards()
		{
			yield return new WaitForSeconds(0.4f);
			// The template is moved onto the grid's layer so that its clones match the grid's
			// layer.
			if (GridReward.gameObject.layer != Resource.gameObject.layer)
			{
				NGUITools.SetLayer(Resource.gameObject, GridReward.gameObject.layer);
			}
			foreach (KeyValuePair<string, int> r in _rewardResources)
			{
				var resourceView = StateManager.Views.LimitedResourcesView[r.Key];
				UiPvpAwardView resourceViewIcon = NGUITools.AddChild(GridReward.gameObject, Resource.gameObject).GetComponent<UiPvpAwardView>();
				// This rounds the reward down to a multiple of DivisorAmount. For example, 137
				// with a divisor of 10 gives 130 and shows "+130", while 7 gives 0 and shows "0".
				// A divisor of zero throws DivideByZeroException.
				int amount = r.Value - r.Value%_pvpBattle.DivisorAmount;
				string resAmountAdd = amount == 0 ? "0" : "+" + amount;
				resourceViewIcon.Init(StateManager, resourceView.IconLarge,resAmountAdd, (int)GridReward.cellWidth - 10);
				resourceViewIcon.AmountLabel.color = new Color32(60, 120, 60, 255);
			}
			
			// The rating-loss row takes its icon from the resource Id in LosePricePvp's price
			// path. Its amount is the negated StartRatingPrice, so a price of 25 is shown as "-25"
			// in red.
			PriceBuilder pricedRaiting = _pvpBattle.LosePricePvp;
			var nameRaiting = pricedRaiting.Price.Path.PathResult.GetResult<StaticResource>().Id;
			var priceRaitingView = StateManager.Views.StaticResourcesView[nameRaiting];
			UiPvpAwardView priceRaitingViewIcon = NGUITools.AddChild(GridReward.gameObject, Resource.gameObject).GetComponent<UiPvpAwardView>();
			int priceRaitingAmount = -_pvpBattle.StartRatingPrice;
			priceRaitingViewIcon.Init(StateManager, priceRaitingView.IconLarge,priceRaitingAmount.ToString(), (int)GridReward.cellWidth - 10);
			priceRaitingViewIcon.AmountLabel.color = new Color32 (180, 40, 40, 255);

			// Reposition runs once, after every icon has been added, so the grid lays out its
			// final children.
			GridReward.Reposition();

			// _tutorialBattle is already set in Init; this confirms it from the current screen.
			var pvpScreen = StateManager.Display.CurrentScreen as UiPvPScreenView;
			if (pvpScreen != null && pvpScreen.TutorialBattle) {
				_tutorialBattle = true;
			}
		}

		public override void OnCloseClicked(GameObject go)
		{
			OnOkClicked(go);
		}

		private void OnOkClicked(GameObject go)
		{
			var screen = StateManager.Display.CurrentScreen as UiPvPScreenView;
			if (screen != null)
			{
				screen.SetSlideMode(false);
			}

			// In an active tutorial, the tutorial director decides the next step. In every other
			// case, the main screen opens and receives the reward dictionary.
			if (_tutorialBattle && StateManager.TutorialDirector.IsEnabled)
			{
				StateManager.TutorialDirector.SkipCondition("pvp_battle_end_button_clicked");
			}
			else
			{
				StateManager.Display.ShowScreen("UIMainScreenView",
					new Dictionary<string, object>() {{"reward", _rewardResources}, {"newBuildingsTalk", true}});
			}
		}

		protected override void OnDestroyed()
		{
			// Detaching both handlers stops the social service and ScreenInfo from calling into a
			// destroyed dialog.
			_socialService.OnChangeConnectionStatus -= FacebookConnected;
			ScreenInfo.OnOrientationChange -= OnResolutionChange;
			base.OnDestroyed();
		}
	}
}
