/*
 * Runs the pre-battle dialog for a PvE level: a title, animated stars for the current score, task
 * targets, horizontal and vertical top lists, a first-clear award and the play buttons. Init reads
 * the map, zone, battle, view and retry parameters and sets the header. LoadContent then builds
 * buttons, tasks, ratings and awards on separate frames, after deciding whether the level offers a
 * special battle action. Each play handler checks the battle requirement, then a price, and ends
 * in ShowPvEScreen, which either retries through the parent battle screen or opens the PvE screen
 * with the damage modifier. The social-connect flow shares a loading dialog and a few flags
 * between its callbacks, and the action and orientation subscriptions made here are removed in
 * OnDestroyed and OnHide.
 */
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using Assets.framework.models.actions;
using assets.framework.models.prices;
using Assets.framework.models.pve_maps;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.time;
using Assets.framework.models.transactions;
using Assets.game.logger;
using Assets.game.models.tasks;
using Assets.game.modelsView.battle_actions;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs.topList;
using Assets.game.views.Prices;
using Assets.game.views.requirements.requirementStrings;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiDetailedLevelDialog : UiDialogController
    {
        // main
        public UILabel ScoreLabel;

        /// <summary>
        /// Award widgets for non-mobile screens; InitAwards picks either these or the Mobile set
        /// below according to ScreenInfo.IsMobile.
        /// </summary>
        public GameObject AwardObject;

        public UILabel AwardLabel;
        public UILabel AwardNameLabel;
        public GameObject AwardPlacer;
        public UIGrid AwardsGrid;
        public UISprite PresentsSprite;
        public UISprite AchievementsSprite;

        /// <summary>
        /// Mobile counterparts of the award widgets; only one of the two sets is active at a time.
        /// </summary>
        public GameObject AwardObjectMobile;
        public UILabel AwardNameLabelMobile;
        public GameObject AwardPlacerMobile;
        public UIGrid AwardsGridMobile;
        public UISprite PresentsSpriteMobile;
        public UISprite AchievementsSpriteMobile;

        public UITable TargetTable;
        public GameObject TaskItemPrefab;
        public GameObject TopListPlacerHorizontal;
        public GameObject TopListPlacerVertical;
        public GameObject PlayButtonPlacer;
        public GameObject PlayButtonXDamagePlacer;
        /// <summary>
        /// Star animators in display order; AnimateStars indexes the first three, so the list needs
        /// at least three entries whenever it is not empty.
        /// </summary>
        public List<Animator> Stars;

        private PveMap _pveMap;
        private Zone _zone;
        private PveBattle _pveBattle;
        private BattleView _battleView;

        /// <summary>
        /// Battle-specific state read from the dialog parameters in Init.
        /// </summary>
        private bool _inviteButtonlock;

        private UiDialogController _dialogLoader;
        private UiTopListController _topControllerHorizontal;
        private UiTopListController _topControllerVertical;
        private bool _facebookConnected;

        private bool _hideLoadedDialog;
        private bool _isShowLoadedDialog;

        /// <summary>
        /// Timer started on resume while a social login is pending; LoggedSocial disposes it.
        /// </summary>
        private Timer _timerDialog;
        private bool _isLogging;
        private BattleActionView _battleActionView;
        private Action _buyAction;
        private Action _battleAction;
        private Transaction _buyTransaction;
        /// <summary>
        /// Damage multiplier passed to the battle; stays 0 until OnBattleAction copies it from the
        /// battle action view.
        /// </summary>
        private int _damageModifer;
        /// <summary>
        /// True when the battle view lists at least one battle action, which switches InitButtons
        /// to the special two-button layout.
        /// </summary>
        private bool _specialBattleStart;
        /// <summary>
        /// Blocks repeated special-play clicks while the crystal transaction dialog is open;
        /// cleared when that dialog is destroyed.
        /// </summary>
        private bool _isTransactionViewOpen;
        private UiBattleScreenView _parentScreen;
        /// <summary>
        /// Set when the dialog was opened from a battle retry; closing and playing then go through
        /// the parent battle screen instead of the map or a new PvE screen.
        /// </summary>
        private bool _fromRetry;
        /// <summary>
        /// Makes OnCloseClicked act once even if close is pressed several times.
        /// </summary>
        private bool _isCloseClicked;
        private ISocialService _socialService;

        protected override void Init()
        {
            // Parameters are read before base.Init so the fields are set when the base class and
            // the code below use them.
            _pveMap = GetParam("pveMap", (PveMap)null);
            _zone = GetParam("zone", (Zone)null);
            _pveBattle = GetParam<PveBattle>("battle", null);
            _battleView = GetParam<BattleView>("battleView", null);
            _parentScreen = GetParam<UiBattleScreenView>("parent_screen", null);
            _fromRetry = GetParam("from_retry", false);
            _socialService = StateManager.SocialServices.SocialService;


            base.Init();

            // A title that is itself a localization key is translated; otherwise it is prefixed
            // with the localized level word, so a title "5" becomes the "ui-level" text followed
            // by " 5".
            HeadLabel.text = Localization.Exists(_battleView.Title)
                ? Localization.Get(_battleView.Title)
                : string.Format("{0} {1}", Localization.Get("ui-level"), _battleView.Title);

            if (_battleView.Items.Length > 0)
            {
                // Award heading and icons are set only when the "pvp_start_c" version check fails
                // or tutorial "2" is completed; InitAwards uses the negation of this same test to
                // hide the award.
                if (!StateManager.Player.Versions.Check("pvp_start_c") || StateManager.Player.Tutorials["2"].IsCompleted())
                {
                    // Buildings get the blueprint heading; every other item type gets the feature
                    // heading.
                    AwardLabel.text = Localization.Get(_battleView.Items[0].ItemType == "building"
                        ? "ui-pve_blueprint_title"
                        : "ui-pve_feature_title");

                    PresentsSprite.enabled = _battleView.Items[0].ItemType == "presents";
                    AchievementsSprite.enabled = _battleView.Items[0].ItemType == "achievements";
                }

            }

            // Subscription to orientation changes; OnHide removes it.
            ScreenInfo.OnOrientationChange += OnResolutionChange;
        }

        protected override void OnShown()
        {
            base.OnShown();
            // With no star animators configured the animation is skipped entirely.
            if(Stars.Count > 0)
                StartCoroutine(AnimateStars());
        }

        IEnumerator AnimateStars()
        {
            // Stars are revealed one by one, 0.3 s apart, and only revealed stars get a click
            // handler.
            var starsCount = GetStarsCount();
            for (int i = 0; i < starsCount; i++)
            {
                Stars[i].SetTrigger("Show");
                UIEventListener.Get(Stars[i].gameObject).onClickCustom += OnStarClicked;
                yield return new WaitForSeconds(0.3f);
            }

            // Remaining slots up to the third are greyed out, e.g. two earned stars leave only
            // index 2 inactive.
            for (int i = starsCount; i < 3; i++)
            {
                Stars[i].SetBool("Inactive", true);
            }
        }

        /// <summary>
        /// Counts earned stars from the battle's score thresholds. The loop does not stop at the
        /// first miss: each threshold the score reaches sets the count to its index plus one. With
        /// thresholds 100, 200, 300 and score 250, indices 0 and 1 pass and the result is 2.
        /// </summary>
        int GetStarsCount()
        {
            int starsCount = 0;
            for (int i = 0; i < _pveBattle.Stars.Count; i++)
            {
                int star = _pveBattle.Stars[i];
                if(_pveBattle.Score < star) continue;
                starsCount = i + 1;
            }

            return starsCount;
        }

        void OnResolutionChange()
        {
            UpdateTopListPosition();
        }

        /// <summary>
        /// Shows only the top list that fits the current orientation and shifts the dialog widget:
        /// 120 units left in landscape, 120 units up in portrait.
        /// </summary>
        void UpdateTopListPosition()
        {
            TopListPlacerHorizontal.SetActive(ScreenInfo.IsHorizontal);
            TopListPlacerVertical.SetActive(!ScreenInfo.IsHorizontal);
            Widget.transform.localPosition = ScreenInfo.IsHorizontal
                ? new Vector3(-120, 0)
                : new Vector3(0, 120);
        }

        /// <summary>
        /// Content is built across several frames after a short delay, in the fixed order buttons,
        /// tasks, ratings, awards; ratings must come after the buttons because
        /// UpdateTopListPosition moves the whole widget.
        /// </summary>
        protected override IEnumerator LoadContent()
        {
            yield return new WaitForSeconds(0.3f);
            // Only the first battle action listed is used.
            _specialBattleStart = _battleView.BattleActions.Count > 0;
            if (_specialBattleStart)
            {
                _battleActionView = StateManager.Views.BattleActionsView[_battleView.BattleActions[0]];
                _battleAction = StateManager.Player.Actions[_battleActionView.BaseAction];
                // Making the battle action raises its made event, which OnBattleAction turns into
                // a battle start; OnDestroyed detaches this handler.
                _battleAction.Event.Attach(_battleAction.ActionEvent.made, OnBattleAction, "*UiDetailedLevelDialog -> Init");
                // A buy action takes precedence over a purchasable transaction; if neither id is
                // set, no buy path is prepared.
                if (!string.IsNullOrEmpty(_battleActionView.BuyActionId))
                {
                    _buyAction = StateManager.Player.Actions[_battleActionView.BuyActionId];
                    _buyAction.Event.Attach(_buyAction.ActionEvent.made, OnBuyAction, "*UiDetailedLevelDialog -> Init");
                }
                else if(!string.IsNullOrEmpty(_battleActionView.BuyTransactionId))
                {
                    _buyTransaction = StateManager.Player.Transactions[_battleActionView.BuyTransactionId];
                }
            }
            else
            {
                // Without a special action the damage button is hidden and the normal play button
                // is centred.
                PlayButtonXDamagePlacer.SetActive(false);
                PlayButtonPlacer.transform.localPosition = Vector3.zero;
            }

            yield return new WaitForSeconds(0.06f);
            InitButtons();

            yield return new WaitForEndOfFrame();
            InitTasks();
            yield return new WaitForEndOfFrame();
            InitRatings();
            yield return new WaitForEndOfFrame();
            InitAwards();
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Completing the buy action re-enters the special play path so that the now-affordable
        /// battle action can be made.
        /// </summary>
        void OnBuyAction(CoreParams arg1, IModelParams arg2)
        {
            OnPlaySpecialClicked(null);
        }

        void InitButtons()
        {
            // Builds a price view for the battle's start price to find out whether starting costs
            // anything.
            var startPriceView = (PriceView) FactoryManager.Instance.Build<StateManager, IPrice>(typeof (PriceView),
                _pveBattle.StartPrice.Type,
                StateManager, _pveBattle.StartPrice);

            // A battle counts as a food battle when any component of its start price has a
            // positive amount; such battles get a single priced play button.
            bool isFoodBattle = false;
            foreach (var priceView in startPriceView.PricesView)
            {
                if (priceView.Amount > 0)
                {
                    isFoodBattle = true;
                    break;
                }
            }

            if (!isFoodBattle)
            {
                if (_specialBattleStart)
                {
                    // Special layout: a plain play button plus a second button that starts the
                    // battle with the damage multiplier.
                    var specialPlayButton = StateManager.Display.AddChild(PlayButtonPlacer, "LevelSpecial_Button").GetComponent<UiButtonTextController>();
                    specialPlayButton.Init(StateManager);
                    UIEventListener.Get(specialPlayButton.gameObject).onClickCustom += OnPlayClicked;
                    var specialXDamageButton = PlayButtonXDamagePlacer.GetComponent<ButtonPlacer>();
                    var damageButton = StateManager.Display.AddChild(PlayButtonXDamagePlacer, "LevelSpecial_xDamage_Button")
                        .GetComponent<UiButtonIconTextController>();

                    // Shows the multiplier with an asterisk prefix, e.g. a modifier of 2 displays
                    // "*2".
                    damageButton.TextLabel.text = "*" + _battleActionView.DamageModifer;

                    // The damage button price comes from the buy action's price view with its
                    // icon, or from the payments manager's price text for a transaction, in which
                    // case the icon is hidden.
                    if (!string.IsNullOrEmpty(_battleActionView.BuyActionId))
                    {
                        var priceView = (PriceView) FactoryManager.Instance.Build<StateManager, IPrice>(typeof (PriceView),
                            _buyAction.Price.Type,
                            StateManager, _buyAction.Price);

                        damageButton.Label.text = GameHelper.GetDigitString(priceView.Amount);                        
                        specialXDamageButton.IconName = priceView.IconMedium;
                    }
                    else if (!string.IsNullOrEmpty(_battleActionView.BuyTransactionId))
                    {
                        damageButton.Label.text = GetPrice(_buyTransaction);
                        damageButton.Icon.enabled = false;
                    }

                    damageButton.Init(StateManager, specialXDamageButton);
                    UIEventListener.Get(damageButton.gameObject).onClickCustom += OnPlaySpecialClicked;
                }
                else
                {
                    // Normal layout: a single localized play button whose prefab name comes from
                    // the placer.
                    var placer = PlayButtonPlacer.GetComponent<ButtonPlacer>();
                    var playButton =
                        StateManager.Display.AddChild(PlayButtonPlacer, placer.GetContentName()).GetComponent<UiButtonTextController>();
                    playButton.TextLabel.text = Localization.Get("ui-play");
                    playButton.Init(StateManager, placer);
                    UIEventListener.Get(playButton.gameObject).onClickCustom += OnPlayClicked;
                }
            }
            else
            {
                // Priced layout: the placer is configured as a large green text-and-price button
                // before its prefab name is derived, so GetContentName reflects these settings.
                var placer = PlayButtonPlacer.GetComponent<ButtonPlacer>();
                placer.ButtonColor = ButtonColor.Green;
                placer.ButtonType = ButtonType.TextPrice;
                placer.ButtonSize = ButtonSize.Large;
                placer.IconName = startPriceView.IconMedium;
                var playButton =
                    StateManager.Display.AddChild(PlayButtonPlacer, placer.GetContentName()).GetComponent<UiButtonIconTextController>();
                playButton.MiddleTextLabel.text = Localization.Get("ui-play");
                playButton.TextLabel.text = GameHelper.GetDigitString(startPriceView.Amount);
                playButton.Init(StateManager, placer);
                UIEventListener.Get(playButton.gameObject).onClickCustom += OnFoodPlayClicked;
            }
        }

        /// <summary>
        /// Handler for the battle action's made event. It stores the damage multiplier before
        /// ShowPvEScreen reads it, and checks whether this dialog is the current one before the
        /// screen changes, hiding itself only if it is not on top.
        /// </summary>
        void OnBattleAction(CoreParams arg1, IModelParams arg2)
        {
            _damageModifer = _battleActionView.DamageModifer;
            var shouldHideDialog = StateManager.Display.CurrentDialog.Id != Id;
            ShowPvEScreen();
            if(shouldHideDialog) Hide();
        }

        private string GetPrice(Transaction transaction)
        {
            return StateManager.PaymentsManager.GetItemPrice(transaction.Id);
        }

        /// <summary>
        /// Adds one task item per battle task, passing the panel's sorting order, and repositions
        /// the table once after all are added.
        /// </summary>
        void InitTasks()
        {
            foreach (var item in _battleView.Tasks)
            {
                var obj = NGUITools.AddChild(TargetTable.gameObject, TaskItemPrefab);
                var target = obj.GetComponent<UiStartTargetView>();
                target.Init(StateManager, item.Value, Panel.sortingOrder);
            }
            TargetTable.Reposition();
        }

        void InitRatings()
        {
            // The invite button counts as available when the social service is connected, or in
            // any non-editor, non-mobile build regardless of connection.
            _facebookConnected = _socialService.IsConnected() || (!Application.isEditor && !Application.isMobilePlatform);

            // Both placers are activated so each top list can be built, then UpdateTopListPosition
            // leaves only the one matching the orientation.
            TopListPlacerHorizontal.SetActive(true);
            TopListPlacerVertical.SetActive(true);
            InitTopList(TopListPlacerHorizontal, ref _topControllerHorizontal, TopListType.Horizontal);
            InitTopList(TopListPlacerVertical, ref _topControllerVertical, TopListType.Vertical);
            UpdateTopListPosition();
        }

        /// <summary>
        /// Creates a top list under the given placer and stores its controller through the ref
        /// argument so OnBindFacebookComplete can switch buttons later. The PveTopListView is
        /// constructed for its work on the controller and not kept.
        /// </summary>
        void InitTopList(GameObject topListPlacer, ref UiTopListController topListController, TopListType type)
        {
            topListController = StateManager.Display.AddChild(topListPlacer, type == TopListType.Vertical
                ? "top_list_vertical" : "top_list")
                .GetComponent<UiTopListController>();

            new PveTopListView(StateManager, topListController,
                new Dictionary<string, object>
                {
                    {"zone", _zone},
                    {"battle", _pveBattle},
                    {"pve_map", _pveMap},
                    {"old_rating", _pveBattle.Score},
                    {"top_list_type", type}
                });

            var topListPlacerOfPlacer = topListController.InviteButtonPlacer.GetComponent<ButtonPlacer>();
            // Button prefab names are composed from the placer settings, e.g. "button_" + size +
            // "_" + type.
            var buttonBlueMedium = StateManager.Display.AddChild(topListController.InviteButtonPlacer,
                "button_" + topListPlacerOfPlacer.ButtonSize + "_" +
                topListPlacerOfPlacer.ButtonType)
                .GetComponent<UiButtonTextController>();

            buttonBlueMedium.Init(StateManager, topListPlacerOfPlacer);
            buttonBlueMedium.TextLabel.text = Localization.Get("ui-invite_friends");
            UIEventListener.Get(buttonBlueMedium.gameObject).onClickCustom += SendAll;
            topListPlacerOfPlacer = topListController.ConnectButtonPlacerPvp.GetComponent<ButtonPlacer>();
            var connectButton = StateManager.Display.AddChild(topListController.ConnectButtonPlacerPvp,
                "button_" + topListPlacerOfPlacer.ButtonSize + "_" +
                topListPlacerOfPlacer.ButtonType)
                .GetComponent<UiButtonIconTextController>();
            connectButton.Init(StateManager, topListPlacerOfPlacer);
            connectButton.MiddleTextLabel.text = string.Format(Localization.Get("ui-connect-title"), _socialService.DisplayName);
            FillConnectToFbButton(connectButton);
            UIEventListener.Get(connectButton.gameObject).onClickCustom += ConnectToFacebook;

            // Exactly one of the invite and connect buttons is visible, chosen from the flag set
            // in InitRatings.
            topListController.InviteButtonPlacer.SetActive(_facebookConnected);
            topListController.ConnectButtonPlacerPvp.SetActive(!topListController.InviteButtonPlacer.activeSelf);
        }

        void InitAwards()
        {
            // hack for mobile screen size
            AwardPlacerMobile.SetActive(ScreenInfo.IsMobile);
            AwardPlacer.SetActive(!ScreenInfo.IsMobile);
            var placer = !ScreenInfo.IsMobile ? AwardPlacer : AwardPlacerMobile;
            var awardGrid = !ScreenInfo.IsMobile ? AwardsGrid : AwardsGridMobile;
            var txtAwardName = !ScreenInfo.IsMobile ? AwardNameLabel : AwardNameLabelMobile;
            var presents = !ScreenInfo.IsMobile ? PresentsSprite : PresentsSpriteMobile;
            var achievements = !ScreenInfo.IsMobile ? AchievementsSprite : AchievementsSpriteMobile;

            // True while the "pvp_start_c" version check passes and tutorial "2" is not completed;
            // in that state no award is shown.
            bool condition = StateManager.Player.Versions.Check("pvp_start_c") && !StateManager.Player.Tutorials["2"].IsCompleted();
            // The award is shown only for a battle with items, whose first item's requirement is
            // met, that has not yet been scored, and outside the tutorial state above.
            placer.SetActive(
                _battleView.Items.Length > 0 && _battleView.Items[0].Requirement.Check() && _pveBattle.Score == 0 && !condition);

            // Same test as above in negated form, so nothing is built whenever the placer was
            // hidden.
            if (_pveBattle.Score != 0 || _battleView.Items.Length == 0 || condition ||
                !_battleView.Items[0].Requirement.Check())
                return;

            var award = StateManager.Display.AddChild(awardGrid.gameObject, "UiLevelAwardView")
                .GetComponent<UiLevelAwardView>();

            award.Init(StateManager, _battleView.Items[0]);

            awardGrid.Reposition();
            // Building awards take their name from the building view in builder map "0"; other
            // items use their own localized name.
            if (_battleView.Items[0].ItemType != "building")
            {
                txtAwardName.text = Localization.Get(_battleView.Items[0].Name);
            }
            else
            {
                var building = StateManager.Views.BuilderMapsView["0"].BuildingsView[_battleView.Items[0].BuildingId];
                txtAwardName.text = Localization.Get(building.Name);
            }

            // The heading label is shared, while the presents and achievements icons are the
            // screen-specific ones picked above.
            if (_battleView.Items.Length > 0)
            {
                if (!StateManager.Player.Versions.Check("pvp_start_c") || StateManager.Player.Tutorials["2"].IsCompleted())
                {
                    AwardLabel.text = Localization.Get(_battleView.Items[0].ItemType == "building"
                        ? "ui-pve_blueprint_title"
                        : "ui-pve_feature_title");

                    presents.enabled = _battleView.Items[0].ItemType == "presents";
                    achievements.enabled = _battleView.Items[0].ItemType == "achievements";
                }

            }
        }

        /// <summary>
        /// From a retry, closing counts as giving up: an unfinished map model is failed and the map
        /// screen is shown with the passed battle and zone. Otherwise the dialog just hides.
        /// </summary>
        public override void OnCloseClicked(GameObject go)
        {
            if(_isCloseClicked) return;

            _isCloseClicked = true;
            if (_fromRetry)
            {
                if (_parentScreen.MapModel != null && !_parentScreen.MapModel.GameVictory)
                {
                    _parentScreen.MapModel.Fail();
                }

                StateManager.Display.ShowScreen("UIMapScreenView",
                    new Dictionary<string, object> {{"passedBattle", _pveBattle}, {"passedBattleZone", _zone}});
            }else
            Hide();
        }

        #region buttons
        /// <summary>
        /// Normal play: the requirement is checked first, then the fail price; if that price cannot
        /// be paid, the UIPveEnergyDialog is shown instead of the battle.
        /// </summary>
        public void OnPlayClicked(GameObject go)
        {
            if (!BattleRequirementCheck()) return;

            if (_pveBattle.FailPrice.Check())
            {
                ShowPvEScreen();
            }
            else
                StateManager.Display.ShowDialog("UIPveEnergyDialog");
        }

        /// <summary>
        /// Special play, tried in order: make the battle action if affordable (its made event
        /// starts the battle through OnBattleAction); else make the buy action if affordable
        /// (OnBuyAction then calls back here); else open the crystal transaction dialog; or, for a
        /// transaction, start a purchase through the payments manager.
        /// </summary>
        public void OnPlaySpecialClicked(GameObject go)
        {
            if(!BattleRequirementCheck() || _isTransactionViewOpen) return;

            if (_pveBattle.FailPrice.Check())
            {
                if (_battleAction.Price.Check())
                {
                    _battleAction.Make();
                }else if (!string.IsNullOrEmpty(_battleActionView.BuyActionId))
                {
                    if (_buyAction.Price.Check())
                    {
                        _buyAction.Make();
                        GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("pve_start_dialog", "special_battle", true);
                    }
                    else if (_buyAction.Price.Check())
                    {
                        _buyAction.Make();
                        GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("pve_start_dialog", "special_battle", true);
                    }
                    else
                    {
                        // The flag stays set until the transaction dialog is destroyed, so further
                        // clicks are ignored while it is open.
                        _isTransactionViewOpen = true;
                        var dialog = StateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile", new Dictionary<string, object> {
                            {"resourceView", "crystals"}
                        });
                        dialog.OnDestroyedDialog += () =>
                        {
                            GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("pve_start_dialog", "to_special_battle", false);
                            _isTransactionViewOpen = false;
                        };
                    }
                }
                else if(!string.IsNullOrEmpty(_battleActionView.BuyTransactionId))
                {
                    // The loading dialog is kept in _dialogLoader so OnSuccess or OnError can hide
                    // it.
                    _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
                    StateManager.PaymentsManager.BuyItem(_buyTransaction.Id, OnSuccess, OnError);
                }
            }
            else
                StateManager.Display.ShowDialog("UIPveEnergyDialog");
        }

        void OnError(string response)
        {
            GameLogger.Log("ShowOrderBoxSuccessError -> " + response);
            if (_dialogLoader != null)
                _dialogLoader.Hide();
        }
        void OnCancel(string response)
        {
            GameLogger.Log("ShowOrderBoxSuccessCancel -> " + response);
            if (_dialogLoader != null)
                _dialogLoader.Hide();
        }

        /// <summary>
        /// Records the bought order under the transaction id joined with the order id (e.g. "x" and
        /// "123" give "x123") and the current Unix time, applies unused transactions, then retries
        /// the special play path.
        /// </summary>
        void OnSuccess(string orderId)
        {
            GameLogger.Log("ShowOrderBoxSuccess OrderId -> " + orderId);
            if (_dialogLoader != null)
                _dialogLoader.Hide();
            _buyTransaction.Add(new TransactionOrder(_buyTransaction.Id + orderId, (int)TimeValue.GetUnixTime()));
            StateManager.Player.UnusedTransactions.UseTransactions();

            OnPlaySpecialClicked(null);
        }

        /// <summary>
        /// Returns true when the battle requirement is met; otherwise shows the requirement text in
        /// red as HUD text and returns false. Text of up to four words gets a line break at every
        /// space, e.g. "Complete level 4" becomes three lines; longer text breaks only after
        /// commas.
        /// </summary>
        bool BattleRequirementCheck()
        {
            var requirement = _pveBattle.Requirement;
            if (requirement.Check()) return true;

            var requirementStringView = (RequirementStringView)FactoryManager.Instance.Build<StateManager, IRequirement>(
            typeof(RequirementStringView), requirement.Id(), StateManager, requirement);

            var requirementString = requirementStringView.RequirementString;
            requirementString = requirementString.Split(' ').Length <= 4
                ? requirementString.Replace(' ', '\n')
                : requirementString.Replace(", ", ",\n");
            StateManager.Display.ShowHUDText(requirementString, Color.red, new Vector3(100, 300, 0));

            return false;
        }

        /// <summary>
        /// Food play: start directly when the start price can be paid. Otherwise, crystals can make
        /// up the missing food only if the storage cap can hold the required amount.
        /// </summary>
        public void OnFoodPlayClicked(GameObject go)
        {
            if (!BattleRequirementCheck()) return;

            if (_pveBattle.StartPrice.Check()) //player has enough soft resources - start real battle
            {
                ShowPvEScreen();
                return;
            }

            var startPriceView = (RequirementPriceView)FactoryManager.Instance.Build<StateManager, IPrice>(typeof(RequirementPriceView),
                _pveBattle.StartPrice.Type,
                StateManager, _pveBattle.StartPrice);
            // The start price is expected to be a RequirementPrice wrapping a
            // LimitedResourcePrice; the casts rely on that for food battles.
            var startPrice = _pveBattle.StartPrice as RequirementPrice;
            var startFoodPrice = (LimitedResourcePrice)startPrice.Price;
            var foodResource = startFoodPrice.Resource();
            // Capacity is Maximum plus Boost; e.g. a maximum of 50 with a boost of 10 cannot cover
            // a cost of 70, so the storage warning is shown instead.
            if (foodResource.Maximum + foodResource.Boost >= startPriceView.Amount)
            {
                var dialogModel = new UiBuyBattleForCrystalsDialog(StateManager, startFoodPrice.Path.PathResult.GetResult<LimitedResource>(), startPriceView.Amount);
                var dialog = StateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object>
                {
                    {"dialogModel", dialogModel}
                });
                // Only a confirmed purchase hides this dialog and starts the battle.
                dialog.OnConfirmed += isConfirmed =>
                {
                    if(!isConfirmed) return;
                    Hide();
                    ShowPvEScreen();
                };
            }
            else
            {
                StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>
                {
                    {"title","ui-warning"},
                    {"text","ui-storages_too_small"},
                    {"onlyYesButton",true},
                    {"yesButtonText","ui-continue"}
                });
            }
        }

        /// <summary>
        /// Starts the battle with the current damage multiplier. A retry goes through the parent
        /// screen and hides this dialog if it is still shown; otherwise a new PvE screen is opened
        /// with the map, zone, battle, view and modifier.
        /// </summary>
        void ShowPvEScreen()
        {
            if (_fromRetry)
            {
                _parentScreen.Retry(_damageModifer);
                if (IsShow)
                {
                    Hide();
                }
            }
            else
                StateManager.Display.ShowScreen("UIPvEScreenView"
                    , new Dictionary<string, object>
                    {
                        {"pveMap", _pveMap},
                        {"zone", _zone},
                        {"battle", _pveBattle},
                        {"battleView", _battleView},
                        {"damage_modifer", _damageModifer}
                    });
        }

        /// <summary>
        /// Plays the pressed animation on a revealed star; AnimateStars attaches this only to
        /// earned stars.
        /// </summary>
        public void OnStarClicked(GameObject go)
        {
            var animator = go.GetComponent<Animator>();
            animator.Play("Pressed");
        }

        #endregion

        #region

        /// <summary>
        /// Opens the social service's invite box.
        /// </summary>
        public void SendAll(GameObject go)
        {
            _socialService.ShowInviteBox();
        }

        /// <summary>
        /// Shows a loading dialog, marks a login as pending and starts bind-and-login. LoggedSocial
        /// and OnBindFacebookComplete are its callbacks, and OnApplicationPause can close the
        /// loader if the app resumes while the login is still pending.
        /// </summary>
        void ConnectToFacebook(GameObject go)
        {
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
            _dialogLoader.OnShow += LoadingProgressShow;


            _isLogging = true;

            _socialService.BindAndLogin(true, LoggedSocial, OnBindFacebookComplete);
        }

        /// <summary>
        /// Runs when the loader finishes showing. If a hide was requested before this point, the
        /// loader is hidden now; otherwise the loader is recorded as shown.
        /// </summary>
        void LoadingProgressShow()
        {
            _isShowLoadedDialog = !_hideLoadedDialog;
            if (_hideLoadedDialog && _dialogLoader != null)
                _dialogLoader.Hide();
        }

        /// <summary>
        /// Clears the pending-login state and stops any resume timer so it does not close the
        /// loader later.
        /// </summary>
        void LoggedSocial(bool b)
        {
            _isLogging = false;
            if (_timerDialog != null)
                _timerDialog.Dispose();
        }

        /// <summary>
        /// When the app resumes with a login still pending, a 2 s timer is started that closes the
        /// loader.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            if (!paused && _isLogging)
            {
                _timerDialog = Timer.Create(2f, OnDisableProgressDialog, true);
            }
        }

        /// <summary>
        /// Closes the loader after the resume timeout; if the loader has not yet been shown, the
        /// hide is deferred to LoadingProgressShow.
        /// </summary>
        void OnDisableProgressDialog()
        {
            _isLogging = false;
            _hideLoadedDialog = !_isShowLoadedDialog;
            if (_dialogLoader != null)
                _dialogLoader.Hide();
        }

        /// <summary>
        /// Hides the loader, or defers the hide if it is not shown yet. On success, both top lists
        /// swap the connect button for the invite button.
        /// </summary>
        void OnBindFacebookComplete(bool obj)
        {
            _hideLoadedDialog = !_isShowLoadedDialog;         
            if (_dialogLoader != null)
                _dialogLoader.Hide();

            if (obj)
            {
                _topControllerHorizontal.ConnectButtonPlacerPvp.SetActive(false);
                _topControllerHorizontal.InviteButtonPlacer.SetActive(true);
                _topControllerVertical.ConnectButtonPlacerPvp.SetActive(false);
                _topControllerVertical.InviteButtonPlacer.SetActive(true);
            }
        }

        #endregion

        /// <summary>
        /// Detaches the action handlers attached in LoadContent; either action may be null when the
        /// level has no special or buy action.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            if (_battleAction != null)
            {
                _battleAction.Event.Detach(_battleAction.ActionEvent.made, OnBattleAction);
            }

            if (_buyAction != null)
            {
                _buyAction.Event.Detach(_buyAction.ActionEvent.made, OnBuyAction);
            }
        }

        /// <summary>
        /// Removes the orientation handler added in Init.
        /// </summary>
        protected override void OnHide()
        {
            base.OnHide();
            if (ScreenInfo.OnOrientationChange != null)
            {
                ScreenInfo.OnOrientationChange -= OnResolutionChange;
            }
        }
    }
}
