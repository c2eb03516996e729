/*
 * Runs the PvE energy dialog for the player's "pve_energy" renewable resource. It shows the
 * countdown to the next unit, five heart sprites and a buy button for the "buy_energy" action.
 * Depending on the social connection and on whether any app friend can receive a present, it shows
 * connect, ask-friends or invite buttons. Init builds the action and buttons, then subscribes to
 * social status and resource changes; a 0.1f Timer and those events all funnel into UpdateView.
 * _isOpenDialog is shared by the buy and ask buttons so that only one child dialog is open at a
 * time. OnDestroyed undoes the subscriptions and disposes the timer.
 */
using assets.framework.core.factories;
using assets.framework.models.rewards;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs.uiTavern;
using Assets.game.views.Prices;
using Assets.game.views.rewards;
using Assets.framework.models.actions;
using assets.framework.models.prices;
using assets.framework.models.resources.renewableResources;
using assets.framework.models.time;
using Assets.game.views.Widgets;
using Assets.game.Components.SocialAuth;
using Assets.framework.models.friendsEnergy;
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.views.Transactions;
using UnityEngine;

namespace Assets.game.Components
{
    public class UiPveEnergyController : UiDialogController
    {
        public UILabel RecoveryTimeLabel;
        public UILabel TimeLabel;

        public GameObject EmptyObject;
        public GameObject EmptyAskFriendButtonPlacer;
        public GameObject EmptyInviteFriendButtonPlacer;
        public GameObject EmptyConnectFacebookButtonPlacer;
        public GameObject BuyButtonPlacer;

        public GameObject FullObject;
        public GameObject FullAskFriendButtonPlacer;
        public GameObject FullInviteFriendButtonPlacer;
        public GameObject FullConnectFacebookButtonPlacer;
        public GameObject EnergyFullLabel;

        public UISprite TimeEnergySprite;
        public int AvatarSize;
        public List<UISprite> HeartSprites;
        public GameObject Amount;

        /// <summary>
        /// Drives UpdateView; it is paused whenever energy reaches the maximum, and nothing in this
        /// class resumes it.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Seconds until the next energy unit. UpdateView recomputes it and
        /// GetCurrentHeartFillAmount reads it.
        /// </summary>
        private int _remainingResTime;
        /// <summary>
        /// Index of the heart that last received a partial fill; it starts at 0.
        /// </summary>
        private int _lastHeartId;

        private RenewableResource _renewableResource;
        private GameObject _buyButton;
        private Assets.framework.models.actions.Action _action;

        private UiAvatarView _avatarView;
        private UiButtonTextController _buyButtonController;
        private UiButtonTextController _askFullFriendsController;
        private UiButtonTextController _askEmptyFriendsController;
        private UiButtonTextController _inviteFullFriendsController;
        private UiButtonTextController _inviteEmptyFriendsController;
        private UiButtonIconTextController _connectFacebookFullController;
        private UiButtonIconTextController _connectFacebookEmptyController;
        /// <summary>
        /// Guard shared by the buy and ask buttons. It is set when one starts and cleared when its
        /// work or child dialog ends.
        /// </summary>
        private bool _isOpenDialog;
        private UiDialogController _dialogLoader;
        private Timer _timerDialog;
        /// <summary>
        /// True from the connect click until LoggedSocial or the 2-second fallback in
        /// OnDisableProgressDialog.
        /// </summary>
        private bool _isLogging;
        /// <summary>
        /// Set once the loading dialog should be gone, so LoadingProgressShow can hide a loader
        /// that finishes showing after login has already completed.
        /// </summary>
        private bool _hideLoadedDialog;


        private ISocialService _socialService;

        protected override void Init()
        {
            // Assigned first because the subscription, InitButtons and UpdateView below all read
            // _socialService.
            _socialService = StateManager.SocialServices.SocialService;

            base.Init();

            _socialService.OnChangeConnectionStatus += OnSocialStatusChanged;

            // InitShopActions has to come before InitButtons, which reads _action for the price
            // and reward.
            InitShopActions();
            InitButtons();

            // The resource must be set before OnTimerTick below, because UpdateView reads it.
            _renewableResource = StateManager.Player.RenewableResources["pve_energy"];
            // Detached again in OnDestroyed with the same event and handler.
            _renewableResource.Event.Attach(_renewableResource.ResourceEvent.changed, OnResourceAmountChanged, "*UiPveEnergyController -> Init");

            _timer = new Timer(0.1f, OnTimerTick, false);
            // One immediate tick fills the view without waiting for the first timer interval.
            OnTimerTick();
        }

        private void OnSocialStatusChanged(bool isConnected)
        {
            UpdateView();
        }

        private void OnResourceAmountChanged(CoreParams cp, IModelParams param)
        {
            // Only pauses the timer; the view itself refreshes on the next UpdateView call.
            if (_renewableResource.RenewableMaximum <= _renewableResource.Amount)
                _timer.Pause();
        }

        private void OnTimerTick()
        {
            UpdateView();
        }

        private void UpdateView()
        {
            var isConnected = _socialService.IsConnected();

            // Time left equals last update plus recovery period minus now, in Unix seconds. For
            // example, last update 1000, recovery 600 and now 1450 give 150, which ParsTimeDigits
            // formats for the label.
            _remainingResTime = (int)(_renewableResource.LastUpdateTime + _renewableResource.RecoveryTime - TimeValue.GetUnixTime());
            TimeLabel.text = UiTavernController.ParsTimeDigits(_remainingResTime);
            // Reloads the buy_energy action and its icon on every refresh.
            InitShopActions();

            // At or above the maximum, the timer stops, the countdown text is cleared and the full
            // label replaces the recovery label.
            if (_renewableResource.Amount >= _renewableResource.RenewableMaximum)
            {
                _timer.Pause();

                TimeLabel.text = string.Empty;
                EnergyFullLabel.SetActive(true);
                RecoveryTimeLabel.enabled = false;
            }
            else
            {
                EnergyFullLabel.SetActive(false);
            }

            // _buyButton is created in InitButtons, so UpdateView must not run before it.
            var buyButtonController = _buyButton.GetComponent<UiButtonTextController>();

            var allowSendPresent = CheckAllowSendPresent();
            // Any amount above zero uses the "full" layout with the buy button's collider disabled
            // and its colour set to inactive. Only zero energy shows the "empty" layout, with the
            // placer's own button colour.
            if (_renewableResource.Amount > 0)
            {
                // Exactly one of the three buttons is active: connect when offline, ask when
                // online and some friend can get a present, invite when online and none can.
                FullConnectFacebookButtonPlacer.SetActive(!isConnected);
                FullAskFriendButtonPlacer.SetActive(allowSendPresent && isConnected);
                FullInviteFriendButtonPlacer.SetActive(!allowSendPresent && isConnected);
                FullObject.SetActive(true);
                EmptyObject.SetActive(false);
                DialogBackground.TitleLabel.text = Localization.Get("ui-pve_energy-title_full");
                _buyButton.GetComponent<BoxCollider>().enabled = false;
                buyButtonController.ChangeState(ButtonColor.Inactive);
            }
            else
            {
                FullObject.SetActive(false);
                EmptyObject.SetActive(true);
                EmptyConnectFacebookButtonPlacer.SetActive(!isConnected);
                EmptyAskFriendButtonPlacer.SetActive(allowSendPresent && isConnected);
                EmptyInviteFriendButtonPlacer.SetActive(!allowSendPresent && isConnected);
                DialogBackground.TitleLabel.text = Localization.Get("ui-pve_energy-title_empty");
                buyButtonController.ChangeState(BuyButtonPlacer.GetComponent<ButtonPlacer>().ButtonColor);
            }

            // Five hearts are assumed. Hearts below Amount are full, the heart at index Amount
            // shows recovery progress, and the rest are empty. For example, Amount 2 gives hearts
            // 0 and 1 full, heart 2 partial, and hearts 3 and 4 empty.
            for (var i = 0; i < 5; i++)
            {
                if (_renewableResource.Amount > i)
                {
                    HeartSprites[i].fillAmount = 1;
                }
                else if (_renewableResource.Amount == i)
                {
                    var emptyAmount = GetCurrentHeartFillAmount();
                    // When the partial heart has moved to a new index and its computed fill is
                    // already at least 0.9, this tick leaves that sprite and _lastHeartId
                    // unchanged.
                    if (_lastHeartId != i && emptyAmount >= 0.9f)
                        continue;
                    HeartSprites[i].fillAmount = emptyAmount;
                    _lastHeartId = i;
                }
                else
                {
                    HeartSprites[i].fillAmount = 0;
                }
            }
        }

        private float GetCurrentHeartFillAmount()
        {
            // Progress through the current recovery period maps onto 0.2 to 0.95. For example,
            // recovery 600 and remaining 150 give 450/600 = 0.75, then 0.75*0.75 + 0.2 = 0.7625.
            // Remaining 600 gives 0.2 and remaining 0 gives 0.95.
            var amount = (float)(_renewableResource.RecoveryTime - _remainingResTime)/(float)_renewableResource.RecoveryTime;
            amount = amount*0.75f + 0.2f;
            return amount;
        }

        private void InitShopActions()
        {
            // The factory builds a RewardView from the action's reward Type. The large icon of its
            // first entry is loaded into TimeEnergySprite.
            _action = StateManager.Player.Actions["buy_energy"];

            var reward = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), _action.Reward.Type, StateManager, _action.Reward);
            var rewardView = reward.RewardsView[0];
            var rewardContent = StateManager.Views.ContentsView[rewardView.IconLarge];
            var rewardAtlas = StateManager.Display.LoadAtlas(rewardContent);

            rewardContent = StateManager.Views.ContentsView[rewardView.IconLarge];
            rewardAtlas = StateManager.Display.LoadAtlas(rewardContent);
            TimeEnergySprite.atlas = rewardAtlas;
            TimeEnergySprite.spriteName = rewardContent.Sprite;
        }

        private void InitButtons()
        {
            // Every button follows the same pattern: the placer's size and type form the prefab
            // name "button_<size>_<type>", the controller is initialised with the placer, the text
            // is localised and a click handler is attached.
            var askEmptyFriendsButtonPlacer = EmptyAskFriendButtonPlacer.GetComponent<ButtonPlacer>();
            var askEmptyFriendsButton = StateManager.Display.AddChild(EmptyAskFriendButtonPlacer, "button_" + askEmptyFriendsButtonPlacer.ButtonSize + "_" + askEmptyFriendsButtonPlacer.ButtonType, true, false);
            _askEmptyFriendsController = askEmptyFriendsButton.GetComponent<UiButtonTextController>();
            _askEmptyFriendsController.Init(StateManager, askEmptyFriendsButtonPlacer);
            _askEmptyFriendsController.TextLabel.text = Localization.Get("ui-ask_friends");
            UIEventListener.Get(askEmptyFriendsButton).onClickCustom += OnAskEmptyFriendsButtonClick;

            var inviteEmptyFriendsButtonPlacer = EmptyInviteFriendButtonPlacer.GetComponent<ButtonPlacer>();
            var inviteEmptyFriendsButton = StateManager.Display.AddChild(EmptyInviteFriendButtonPlacer, "button_" + inviteEmptyFriendsButtonPlacer.ButtonSize + "_" + inviteEmptyFriendsButtonPlacer.ButtonType, true, false);
            _inviteEmptyFriendsController = inviteEmptyFriendsButton.GetComponent<UiButtonTextController>();
            _inviteEmptyFriendsController.Init(StateManager, inviteEmptyFriendsButtonPlacer);
            _inviteEmptyFriendsController.TextLabel.text = Localization.Get("ui-invite_friends");
            // Both invite buttons, empty and full, share OnAddFriendsButtonClick.
            UIEventListener.Get(inviteEmptyFriendsButton).onClickCustom += OnAddFriendsButtonClick;

            var connectFacebookEmptyButtonPlacer = EmptyConnectFacebookButtonPlacer.GetComponent<ButtonPlacer>();
            var connectFacebookEmptyButton = StateManager.Display.AddChild(EmptyConnectFacebookButtonPlacer, "button_" + connectFacebookEmptyButtonPlacer.ButtonSize + "_" + connectFacebookEmptyButtonPlacer.ButtonType, true, false);
            _connectFacebookEmptyController = connectFacebookEmptyButton.GetComponent<UiButtonIconTextController>();
            _connectFacebookEmptyController.Init(StateManager, connectFacebookEmptyButtonPlacer);
            // The service's display name is inserted into the localised connect title.
            _connectFacebookEmptyController.MiddleTextLabel.text = string.Format(Localization.Get("ui-connect-title"), _socialService.DisplayName);
            FillConnectToFbButton(_connectFacebookEmptyController);
            UIEventListener.Get(_connectFacebookEmptyController.gameObject).onClickCustom += OnConnectFacebookButtonClick;

            connectFacebookEmptyButtonPlacer = FullConnectFacebookButtonPlacer.GetComponent<ButtonPlacer>();
            connectFacebookEmptyButton = StateManager.Display.AddChild(FullConnectFacebookButtonPlacer, "button_" + connectFacebookEmptyButtonPlacer.ButtonSize + "_" + connectFacebookEmptyButtonPlacer.ButtonType, true, false);
            _connectFacebookFullController = connectFacebookEmptyButton.GetComponent<UiButtonIconTextController>();
            _connectFacebookFullController.Init(StateManager, connectFacebookEmptyButtonPlacer);
            _connectFacebookFullController.MiddleTextLabel.text = string.Format(Localization.Get("ui-connect-title"), _socialService.DisplayName);
            FillConnectToFbButton(_connectFacebookFullController);
            // Both connect buttons share OnConnectFacebookButtonClick.
            UIEventListener.Get(_connectFacebookFullController.gameObject).onClickCustom += OnConnectFacebookButtonClick;

            var askFullFriendsButtonPlacer = FullAskFriendButtonPlacer.GetComponent<ButtonPlacer>();
            var askFullFriendsButton = StateManager.Display.AddChild(FullAskFriendButtonPlacer, "button_" + askFullFriendsButtonPlacer.ButtonSize + "_" + askFullFriendsButtonPlacer.ButtonType, true, false);
            _askFullFriendsController = askFullFriendsButton.GetComponent<UiButtonTextController>();
            _askFullFriendsController.Init(StateManager, askFullFriendsButtonPlacer);
            _askFullFriendsController.TextLabel.text = Localization.Get("ui-ask_friends");
            UIEventListener.Get(askFullFriendsButton).onClickCustom += OnAskFullFriendsButtonClick;

            var inviteFullFriendsButtonPlacer = FullInviteFriendButtonPlacer.GetComponent<ButtonPlacer>();
            var inviteFullFriendsButton = StateManager.Display.AddChild(FullInviteFriendButtonPlacer, "button_" + inviteFullFriendsButtonPlacer.ButtonSize + "_" + inviteFullFriendsButtonPlacer.ButtonType, true, false);
            _inviteFullFriendsController = inviteFullFriendsButton.GetComponent<UiButtonTextController>();
            _inviteFullFriendsController.Init(StateManager, inviteFullFriendsButtonPlacer);
            _inviteFullFriendsController.TextLabel.text = Localization.Get("ui-invite_friends");
            UIEventListener.Get(inviteFullFriendsButton).onClickCustom += OnAddFriendsButtonClick;

            // The price view, built by the factory from the price Type, supplies the amount and
            // the medium icon for the buy button. The reward amount fills the refill text.
            var actionPrice = (Price)_action.Price;
            var price = (PriceView)FactoryManager.Instance.Build<StateManager, Price>(typeof(PriceView), actionPrice.Type, StateManager, actionPrice);
            var reward = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), _action.Reward.Type, StateManager, _action.Reward);
            var priceContent = StateManager.Views.ContentsView[price.IconMedium];
            var priceAtlas = StateManager.Display.LoadAtlas(priceContent);

            var buyButtonPlacer = BuyButtonPlacer.GetComponent<ButtonPlacer>();
            _buyButton = StateManager.Display.AddChild(BuyButtonPlacer, "button_" + buyButtonPlacer.ButtonSize + "_" + buyButtonPlacer.ButtonType, true, false);
            _buyButtonController = _buyButton.GetComponent<UiButtonTextController>();
            _buyButtonController.Init(StateManager, buyButtonPlacer);
            _buyButtonController.PriceLabel.text = price.Amount.ToString();
            _buyButtonController.PriceSprite.atlas = priceAtlas;
            _buyButtonController.PriceSprite.spriteName = priceContent.Sprite;
            _buyButtonController.TextLabel.text = string.Format(Localization.Get("ui-pve_energy-button_refill"), reward.Amount);
            UIEventListener.Get(_buyButton).onClickCustom += OnBuyButtonClick;
        }

        private bool CheckAllowSendPresent()
        {
            // Returns true as soon as one random app friend passes CheckSend; an empty friend list
            // gives false.
            var list = _socialService.GetRandomFriends(TypeUsers.App);
            var presentsEnergy = StateManager.Player.PresentsEnergy;
            foreach (var friend in list)
            {
                if (presentsEnergy.CheckSend(friend.Uid))
                {
                    return true;
                }
            }

            return false;
        }

        public void OnBuyButtonClick(GameObject go)
        {
            if (_isOpenDialog)
            {
                return;
            }
            _isOpenDialog = true;

            var price = (Price)_action.Price;
            // If the player can afford it, the action is made at once, then the flying reward
            // plays and the view refreshes.
            if (price.Check())
            {
                _action.Make();
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("pve_energy_controller", "buy_energy", true);
                Animate();
                UpdateView();
                // Released right away here; in the other branch it is released only when the shop
                // dialog is destroyed.
                _isOpenDialog = false;
            }
            else
            {
                // Opens the crystals shop, choosing the mobile layout when ScreenInfo.IsMobile is
                // set.
                var dialog = StateManager.Display.ShowDialog(ScreenInfo.IsMobile ? "UITransactionsView_Mobile" : "UITransactionsView", new Dictionary<string, object> { { "resourceView", "crystals" } });
                dialog.OnDestroyedDialog += () =>
                {
                    _isOpenDialog = false;
                    // This event is sent every time the shop closes, whatever the outcome.
                    GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("pve_energy_controller", "to_buy_energy", false);
                    // The price is checked again after the shop closes, so energy is bought
                    // automatically if the player now has enough.
                    if (price.Check())
                    {
                        _action.Make();
                        GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("pve_energy_controller", "buy_energy", true);
                        Animate();
                        UpdateView();
                    }
                };
            }
        }

        protected void Animate()
        {
            // Spawns a ResourceItemAnimation at the Amount object's position, showing "+N" with
            // the reward's medium icon.
            var reward = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), _action.Reward.Type, StateManager, _action.Reward);
             var rewardContent = StateManager.Views.ContentsView[reward.IconMedium];

            var fly = StateManager.Display.AddChild(StateManager.Display.Root, "ResourceItemAnimation", false, false);
            fly.SetActive(true);
            fly.transform.position = Amount.transform.position;
            var flyAnimation = fly.GetComponent<ResourseItemAnimationView>();
            flyAnimation.Init(StateManager, new Dictionary<string, object>
                                                {
                                                    {"resource_id", "pve_energy"},
                                                    {"text", "+" + reward.Amount},
                                                    {"sprite_atlas", StateManager.Display.LoadAtlas(rewardContent)},
                                                    {"sprite_name", rewardContent.Sprite}
                                                });
            flyAnimation.Play();
        }

        public void OnAskEmptyFriendsButtonClick(GameObject go)
        {
            if (_isOpenDialog)
            {
                return;
            }
            _isOpenDialog = true;

            // Both ask buttons open the same UiSendPresents request dialog and refresh the view
            // after it closes, so the button layout reflects any presents sent.
            var dialog = StateManager.Display.ShowDialog("UiSendPresents", new Dictionary<string, object> { {"type", "request"} });
            dialog.OnDestroyedDialog += () =>
            {
                _isOpenDialog = false;
                UpdateView();
            };
        }
        public void OnAskFullFriendsButtonClick(GameObject go)
        {
            if (_isOpenDialog)
            {
                return;
            }
            _isOpenDialog = true;

            var dialog = StateManager.Display.ShowDialog("UiSendPresents", new Dictionary<string, object> { { "type", "request" } });
            dialog.OnDestroyedDialog += () =>
            {
                _isOpenDialog = false;
                UpdateView();
            };
        }

        public void OnConnectFacebookButtonClick(GameObject go)
        {
            // Shows a loading dialog while BindAndLogin runs. LoggedSocial and OnBindComplete are
            // its callbacks and both work to clear or hide the loader.
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
            // Covers the case where binding finishes before the loader has appeared:
            // LoadingProgressShow then hides it as soon as it shows.
            _dialogLoader.OnShow += LoadingProgressShow;
            _isLogging = true;
            _socialService.BindAndLogin(true, LoggedSocial, OnBindComplete);
        }

        private void LoadingProgressShow()
        {
            if (_hideLoadedDialog && _dialogLoader != null)
                _dialogLoader.Hide();
        }

        private void LoggedSocial(bool b)
        {
            _isLogging = false;
            // Login finished, so any pending 2-second fallback timer is disposed.
            if (_timerDialog != null)
                _timerDialog.Dispose();
        }

        private void OnApplicationPause(bool paused)
        {
            // Unity calls this on pause and resume. If the app resumes while a login is still
            // pending, a 2-second timer starts that gives up and hides the loader.
            if (!paused && _isLogging)
            {
                _timerDialog = Timer.Create(2f, OnDisableProgressDialog, true);
            }
        }

        private void OnDisableProgressDialog()
        {
            // Gives up waiting for login: clears _isLogging and hides the loader now, or as soon
            // as it shows.
            _isLogging = false;
            _hideLoadedDialog = true;
            if (_dialogLoader != null)
                _dialogLoader.Hide();
        }

        private void OnBindComplete(bool obj)
        {
            // Hides the loader and refreshes the view; OnSocialStatusChanged may refresh it as
            // well.
            _hideLoadedDialog = true;
            if (_dialogLoader != null)
                _dialogLoader.Hide();
            UpdateView();
        }

        public void OnAddFriendsButtonClick(GameObject go)
        {
            // Both invite buttons open the social service's invite box directly, without the
            // _isOpenDialog guard.
            _socialService.ShowInviteBox();
        }

        void Update()
        {
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            // Undoes the Init subscriptions so the social service and the resource stop calling a
            // destroyed dialog.
            _socialService.OnChangeConnectionStatus -= OnSocialStatusChanged;

            if (_timer != null)
                _timer.Dispose();

            _renewableResource.Event.Detach(_renewableResource.ResourceEvent.changed, OnResourceAmountChanged);
        }
    }
}
