/*
 * Shows a purchase offer dialog whose layout comes from the transaction view named by the
 * "transactionView" param. It keeps one pre-built layout controller per screen shape: tablet,
 * mobile landscape and mobile portrait. Init styles the timer, old price and button positions on
 * all three layouts, but spawns the buy and close buttons only under the layout that is active
 * when the dialog opens, and OnOrientationChange later moves them to the new layout. A buy click
 * shows a loading dialog and calls the payments manager; OnSuccess records an order, fires
 * OfferComplete and hides, while OnError only releases the click lock. Analytics design events
 * mark opening, buy start and purchase, with level-specific variants when a battle title is
 * passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.models.requirement;
using assets.framework.models.time;
using Assets.framework.models.transactions;
using Assets.game.Components;
using Assets.game.logger;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Buttons;
using Assets.game.views.Orientation;
using Assets.game.views.requirements.requirementStrings;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiOfferView : UiDialogController
    {
        /// <summary>
        /// Invoked only from OnSuccess, after the order is recorded and just before the dialog
        /// hides.
        /// </summary>
        public Action OfferComplete;

        /// <summary>
        /// All three layouts are configured in Init so that a rotation can switch between them, but
        /// only the one chosen by GetOrientation is active at a time.
        /// </summary>
        public OfferOrientationController IPadOrientation;
        public OfferOrientationController MobileHorizontalOrientation;
        public OfferOrientationController MobileVerticalOrientation;

        /// <summary>
        /// The active layout, whose placers hold the spawned buttons and whose TimeLabel the
        /// UpdateTime countdown writes to.
        /// </summary>
        private OfferOrientationController _currentOrientation;

        private TransactionView _transactionView;
        private Transaction _transaction;
        private string _transactionViewId;
        private string _battleTitle;
        /// <summary>
        /// Offer end as Unix seconds, or -1 when the requirement reports long.MaxValue, meaning no
        /// end.
        /// </summary>
        private double _tsEndOffer;
        private UiDialogController _dialogLoader;
        /// <summary>
        /// Blocks duplicate purchase requests; set on a buy click and cleared only by OnError.
        /// </summary>
        private bool _isBuyClicked;
        private UiButtonController _closeButtonController;
        private UiButtonTextController _buyButtonController;
        /// <summary>
        /// Set first in OnDestroyed so a late orientation event returns without touching destroyed
        /// objects.
        /// </summary>
        private bool _isDestroyed;

        /// <summary>
        /// Maps the offer's size string to the placer enum; SetButtonsPositions indexes it
        /// directly, so a string outside these three keys throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, ButtonSize> _buttonSize = new Dictionary<string, ButtonSize>
        {
            {"medium", ButtonSize.Medium},
            {"large", ButtonSize.Large},
            {"small", ButtonSize.Small}
        };

        /// <summary>
        /// Maps the offer's color string the same way; only these six keys are accepted.
        /// </summary>
        private readonly Dictionary<string, ButtonColor> _buttonColor = new Dictionary<string, ButtonColor>
        {
            {"blue", ButtonColor.Blue},
            {"green", ButtonColor.Green},
            {"inactive", ButtonColor.Inactive},
            {"none", ButtonColor.None},
            {"red", ButtonColor.Red},
            {"yellow", ButtonColor.Yellow}
        };

        protected override void Init()
        {
            // Written before base.Init runs, so the flag is already in Param when the base
            // initialization executes.
            Param["disableBackground"] = true;

            base.Init();

            _transactionViewId = GetParam<string>("transactionView");
            GameAnalyticsManager.SendDesignEvent("Offers:Open:" + _transactionViewId);

            _battleTitle = GetParam<string>("battleTitle");
            if (!string.IsNullOrEmpty(_battleTitle))
                GameAnalyticsManager.SendDesignEvent("Offers:OpenOnLevel:" + _transactionViewId + ":" + _battleTitle);

            _transactionView = StateManager.Views.TransactionsView[_transactionViewId];
            // The player's transaction is looked up only when the view carries an id; otherwise
            // _transaction stays null.
            if (!string.IsNullOrEmpty(_transactionView.Id))
                _transaction = StateManager.Player.Transactions[_transactionView.Id];

            var offer = _transactionView.Offer;

            // Only the layout matching the current screen is switched on here.
            _currentOrientation = GetOrientation();
            _currentOrientation.gameObject.SetActive(true);

            if (offer.OfferTimeIsActive)
            {
                // The factory builds a requirement string view for the offer's requirement, used
                // only for its end timestamp.
                var requirementString =
                    FactoryManager.Instance.Build<StateManager, IRequirement>(
                        typeof (RequirementStringView), _transactionView.Requirement.Id(), StateManager,
                        _transactionView.Requirement) as RequirementStringView;

                // For example, a TsEnd of long.MaxValue stores -1; UpdateTime then computes -1
                // minus the current time, clamps the negative result to 0 and shows 00:00:00.
                _tsEndOffer = requirementString.TsEnd == long.MaxValue ? -1 : requirementString.TsEnd;

                // Every layout gets its timer styled, so the label is already formatted if the
                // device rotates later.
                SetTimerLabel(IPadOrientation, offer.IPadOrientation);
                SetTimerLabel(MobileHorizontalOrientation, offer.MobileHorizontalOrientation);
                SetTimerLabel(MobileVerticalOrientation, offer.MobileVerticalOrientation);

                StartCoroutine(UpdateTime());
            }
            else
            {
                // Untimed offer: the time block is hidden in all three layouts and no countdown
                // coroutine starts.
                IPadOrientation.TimeGo.SetActive(false);
                MobileHorizontalOrientation.TimeGo.SetActive(false);
                MobileVerticalOrientation.TimeGo.SetActive(false);
            }

            // With no old transaction id the old-price block is hidden everywhere; with one,
            // SetOldTransaction may still hide it when OfferOldPriceActive is false.
            if (string.IsNullOrEmpty(_transactionView.OldTransactionId))
            {
                IPadOrientation.OldPriceGo.SetActive(false);
                MobileHorizontalOrientation.OldPriceGo.SetActive(false);
                MobileVerticalOrientation.OldPriceGo.SetActive(false);
            }
            else
            {
                SetOldTransaction(IPadOrientation, offer.IPadOrientation);
                SetOldTransaction(MobileHorizontalOrientation, offer.MobileHorizontalOrientation);
                SetOldTransaction(MobileVerticalOrientation, offer.MobileVerticalOrientation);
            }

            SetButtonsPositions(IPadOrientation, offer.IPadOrientation);
            SetButtonsPositions(MobileHorizontalOrientation, offer.MobileHorizontalOrientation);
            SetButtonsPositions(MobileVerticalOrientation, offer.MobileVerticalOrientation);


            // The buy button exists only for the "transaction" offer type; otherwise
            // _buyButtonController stays null and OnOrientationChange skips it.
            if (_transactionView.Offer.OfferType == "transaction")
            {
                // Spawned under the current layout's placer only; OnOrientationChange moves it to
                // the other layout.
                var buyButton = StateManager.Display.AddChild(_currentOrientation.BuyButtonPlacer.gameObject,
                    offer.OfferActionButtonPrefab, false);
                _buyButtonController = buyButton.GetComponent<UiButtonTextController>();
                _buyButtonController.Init(StateManager, _currentOrientation.BuyButtonPlacer);
                // The label shows the price string that the payments manager returns for the
                // transaction id.
                _buyButtonController.TextLabel.text = GetPrice(_transaction);
                UIEventListener.Get(buyButton).onClickCustom += OnButtonClick;
            }

            var closeButton = StateManager.Display.AddChild(_currentOrientation.CloseButtonPlacer, "close_button");
            _closeButtonController = closeButton.GetComponent<UiButtonController>();
            _closeButtonController.Init(StateManager, null);
            UIEventListener.Get(closeButton).onClickCustom += OnCloseClicked;

            // SD screens use the SD picture URLs and SdScale in LoadBackground.
            var isSd = !ScreenInfo.IsHD;

            // On mobile both the landscape and portrait backgrounds load up front, because the
            // device can rotate between them; the tablet layout loads only its own.
            if (ScreenInfo.IsMobile)
            {
                LoadBackground(isSd, MobileHorizontalOrientation, offer.MobileHorizontalOrientation);
                LoadBackground(isSd, MobileVerticalOrientation, offer.MobileVerticalOrientation);
            }
            else
            {
                LoadBackground(isSd, IPadOrientation, offer.IPadOrientation);
            }

            // Subscribed last and removed in OnDestroyed.
            ScreenInfo.OnOrientationChange += OnOrientationChange;
        }

        /// <summary>
        /// Toggles the placer in every layout, so the setting survives a later rotation.
        /// </summary>
        public void SetCloseButtonActive(bool isActive)
        {
            IPadOrientation.CloseButtonPlacer.SetActive(isActive);
            MobileHorizontalOrientation.CloseButtonPlacer.SetActive(isActive);
            MobileVerticalOrientation.CloseButtonPlacer.SetActive(isActive);
        }

        /// <summary>
        /// Position arrays are read as x, y, z and the size array as width, height; the size and
        /// color keys are shared by all layouts, while the geometry is per layout.
        /// </summary>
        private void SetButtonsPositions(OfferOrientationController offerOrientation, OfferOrientationView offerView)
        {
            offerOrientation.BuyButtonPlacer.ButtonSize =
                _buttonSize[_transactionView.Offer.OfferButtonActionTypeSize];
            var widget = offerOrientation.BuyButtonPlacer.GetComponent<UIWidget>();
            widget.width = offerView.OfferButtonActionSize[0];
            widget.height = offerView.OfferButtonActionSize[1];
            offerOrientation.BuyButtonPlacer.transform.localPosition = new Vector3(offerView.OfferButtonActionPosition[0],
                offerView.OfferButtonActionPosition[1], offerView.OfferButtonActionPosition[2]);
            offerOrientation.BuyButtonPlacer.ButtonColor = _buttonColor[_transactionView.Offer.OfferButtonActionColor];

            offerOrientation.CloseButtonPlacer.transform.localPosition = new Vector3(
                offerView.OfferCloseButtonPosition[0], offerView.OfferCloseButtonPosition[1],
                offerView.OfferCloseButtonPosition[2]);
        }

        /// <summary>
        /// Adds an avatar view under the layout's background placer and loads the offer picture for
        /// the current language into it.
        /// </summary>
        private void LoadBackground(bool isSd, OfferOrientationController offerOrientation,
            OfferOrientationView offerView)
        {
            var avatarImage =
                StateManager.Display.AddChild(offerOrientation.BackgroundPlacer, "ui_avatar_view")
                    .GetComponent<UiAvatarView>();
            avatarImage.Init(StateManager, 64, 64);


            var urls = new Dictionary<string, string>
            {
                {"RUSSIAN", !isSd ? offerView.OfferPictureUrlRu : offerView.SdOfferPictureUrlRu},
                {"ENGLISH", !isSd ? offerView.OfferPictureUrlUs : offerView.SdOfferPictureUrlUs},
                {"FRENCH", !isSd ? offerView.OfferPictureUrlFr : offerView.SdOfferPictureUrlFr}
            };


            // English is the fallback: a language key outside RUSSIAN, ENGLISH and FRENCH keeps
            // the English URL.
            var url = urls["ENGLISH"];
            if (urls.ContainsKey(Localization.language))
                url = urls[Localization.language];

            // HD loads at scale 1.0, while SD uses the offer's configured SdScale.
            avatarImage.Load(url, !isSd ? 1.0f : offerView.SdScale);
        }

        /// <summary>
        /// Shows the crossed-out price of the old transaction at the configured position when the
        /// offer enables it; otherwise it hides the block for this layout.
        /// </summary>
        private void SetOldTransaction(OfferOrientationController offerOrientation, OfferOrientationView offerView)
        {
            if (_transactionView.Offer.OfferOldPriceActive)
            {
                offerOrientation.OldPriceGo.SetActive(true);
                offerOrientation.OldPriceGo.transform.localPosition = new Vector3(offerView.OfferOldPricePosition[0],
                    offerView.OfferOldPricePosition[1], offerView.OfferOldPricePosition[2]);

                // Looked up by OldTransactionId, which Init has already checked is non-empty
                // before calling here.
                var oldStaticTransaction = StateManager.Player.Transactions[_transactionView.OldTransactionId];

                offerOrientation.OldPriceLabel.text = GetPrice(oldStaticTransaction);
            }
            else
                offerOrientation.OldPriceGo.SetActive(false);
        }

        private void SetTimerLabel(OfferOrientationController offerOrientation, OfferOrientationView offerView)
        {
            offerOrientation.TimeGo.SetActive(true);

            // Colors are stored as 0–255 components and divided by 255f into Unity's 0–1 range;
            // for example, 255, 128, 0 becomes (1, about 0.502, 0), with alpha 1.
            var effectColor = new Color(offerView.OfferShadowTimeColor[0]/255f, offerView.OfferShadowTimeColor[1]/255f,
                offerView.OfferShadowTimeColor[2]/255f);

            offerOrientation.TimeLabel.effectColor = effectColor;

            var color = new Color(offerView.OfferTimeColor[0]/255f, offerView.OfferTimeColor[1]/255f,
                offerView.OfferTimeColor[2]/255f);

            offerOrientation.TimeLabel.color = color;
            offerOrientation.TimeLabel.fontSize = offerView.OfferTimeSize;

            offerOrientation.TimeLabel.transform.localPosition = new Vector3(offerView.OfferTimePosition[0],
                offerView.OfferTimePosition[1], offerView.OfferTimePosition[2]);
        }

        /// <summary>
        /// Swaps the active layout after a rotation, moving the spawned buttons into the new
        /// layout's placers before the old layout is switched off.
        /// </summary>
        private void OnOrientationChange()
        {
            if (_isDestroyed)
                return;

            var oldController = _currentOrientation;
            _currentOrientation = GetOrientation();
            if (oldController != null)
            {
                if (_closeButtonController != null)
                    _closeButtonController.OnChangeOrientation(_currentOrientation.CloseButtonPlacer);

                if (_buyButtonController != null)
                    _buyButtonController.OnChangeOrientation(_currentOrientation.BuyButtonPlacer.gameObject);

                oldController.gameObject.SetActive(false);
            }
            _currentOrientation.gameObject.SetActive(true);
        }

        /// <summary>
        /// Non-mobile screens always get the tablet layout; mobile picks landscape or portrait from
        /// ScreenInfo.IsHorizontal.
        /// </summary>
        private OfferOrientationController GetOrientation()
        {
            return !ScreenInfo.IsMobile
                ? IPadOrientation
                : (!ScreenInfo.IsHorizontal ? MobileVerticalOrientation : MobileHorizontalOrientation);
        }

        private string GetPrice(Transaction transaction)
        {
            return StateManager.PaymentsManager.GetItemPrice(transaction.Id);
        }

        /// <summary>
        /// Starts a purchase once: the lock stays set until OnError, so repeated clicks are ignored
        /// while a request is pending or after success.
        /// </summary>
        private void OnButtonClick(GameObject go)
        {
            if (_isBuyClicked)
                return;

            _isBuyClicked = true;

            // Fullscreen is left at the same width and height before the purchase call.
            if (Screen.fullScreen)
                Screen.SetResolution(Screen.width, Screen.height, false);

            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog") as UiDialogController;

            // The payments manager reports back through OnSuccess with an order id or through
            // OnError with a response string.
            StateManager.PaymentsManager.BuyItem(_transaction.Id, OnSuccess, OnError);

            GameAnalyticsManager.SendDesignEvent("Offers:StartBuy:" + _transactionViewId);
            if (!string.IsNullOrEmpty(_battleTitle))
                GameAnalyticsManager.SendDesignEvent("Offers:StartBuyOnLevel:" + _transactionViewId + ":" + _battleTitle);
        }

        /// <summary>
        /// On failure the loading dialog is hidden and buying is allowed again; the offer dialog
        /// stays open.
        /// </summary>
        private void OnError(string response)
        {
            _isBuyClicked = false;

            if (_dialogLoader != null)
                _dialogLoader.Hide();

            GameLogger.Log("ShowOrderBoxSuccessError -> " + response);
        }

        private void OnSuccess(string orderId)
        {
            if (_dialogLoader != null)
                _dialogLoader.Hide();

            // The order key joins the transaction id and the store order id with no separator, so
            // "pack1" and "123" give "pack1123"; the timestamp is Unix seconds cast to int.
            var modelTransaction = StateManager.Player.Transactions[_transaction.Id];
            modelTransaction.Add(new TransactionOrder(modelTransaction.Id + orderId,
                (int) TimeValue.GetUnixTime()));

            // Runs after the new order is added to the player's transaction.
            StateManager.Player.UnusedTransactions.UseTransactions();

            GameLogger.Log("ShowOrderBoxSuccess OrderId -> " + orderId);

            GameAnalyticsManager.SendDesignEvent("Offers:Bought:" + _transactionViewId);
            if (!string.IsNullOrEmpty(_battleTitle))
                GameAnalyticsManager.SendDesignEvent("Offers:BoughtOnLevel:" + _transactionViewId + ":" + _battleTitle);

            if (OfferComplete != null)
                OfferComplete();

            Hide();
        }

        /// <summary>
        /// Counts down once per second while the offer requirement holds. For example, 3725 seconds
        /// left shows 01:02:05; hours do not wrap, so 90000 seconds shows 25:00:00.
        /// </summary>
        private IEnumerator UpdateTime()
        {
            while (_transactionView.Requirement.Check())
            {
                var time = (int) (_tsEndOffer - (int) TimeValue.GetUnixTime());
                if (time < 0)
                    time = 0;

                _currentOrientation.TimeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", time/60/60, time/60%60,
                    time%60);

                yield return new WaitForSeconds(1);
            }

            // Once the requirement fails, the timer is hidden, and the dialog hides after polling
            // every half second while a loading dialog reference is held.
            _currentOrientation.TimeGo.SetActive(false);
            while (_dialogLoader != null)
                yield return new WaitForSeconds(0.5f);

            Hide();
        }

        public override void OnCloseClicked(GameObject go)
        {
            Hide();
        }

        protected override void OnDestroyed()
        {
            // Set before base.OnDestroyed so OnOrientationChange ignores any event raised during
            // teardown.
            _isDestroyed = true;

            base.OnDestroyed();

            ScreenInfo.OnOrientationChange -= OnOrientationChange;
        }
    }
}
