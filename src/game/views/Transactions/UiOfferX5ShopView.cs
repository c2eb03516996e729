/*
 * Shows the "endless_sale" offer inside a shop tab. Init either hides the tab and closes the gap
 * in the tab grid when the offer's requirement fails, or places the offer dialog's prefab into the
 * items area as an embedded view without close button. Completion of the offer is forwarded
 * through OnComplete, and each activation of the tab sends an analytics design event.
 */
using System.Collections.Generic;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Dialogs;
using UnityEngine;

namespace Assets.game.views.Transactions
{
    public class UiOfferX5ShopView : UiBaseShopView
    {
        private TransactionView _transactionView;

        public System.Action OnComplete;

        public override void Init(StateManager stateManager, Dictionary<string, object> param)
        {
            base.Init(stateManager, param);

            var ui_tabs = param["TabsGo"] as UIGrid;

            HeadLabel = Localization.Get("ui-offerx5");

            _transactionView = _stateManager.Views.TransactionsView["endless_sale"];

            if (!_transactionView.Requirement.Check())
            {
                _tab.SetActive(false);
                _itemsPlace.SetActive(false);
                // The tab grid is optional; when given, Reposition closes the gap left by the
                // hidden tab.
                if (ui_tabs != null)  ui_tabs.Reposition();
                return;
            }
                        
            string offerWindowPath = _transactionView.Offer.OfferDialogPrefab;
            GameObject offerWindowInstance = _stateManager.Display.AddChild(_itemsPlace, offerWindowPath);
            UiOfferView oView = offerWindowInstance.GetComponent<UiOfferView>();
            // The offer prefab's own Panel is destroyed before InnerInit, so the embedded copy
            // does not keep it.
            Object.Destroy(oView.Panel);

            // The lambda reads OnComplete when the offer completes, so a handler assigned after
            // Init is still called.
            oView.OfferComplete += () =>OnComplete.Invoke();

            oView.InnerInit(offerWindowPath, _stateManager, new Dictionary<string, object>{{"disable_fade", true},{"transactionView", _transactionView.Id }});

            oView.SetCloseButtonActive(false);
        }

        public override void SetActiveTab(bool active)
        {
            base.SetActiveTab(active);

            if (active)
            {
                // Sent on every activation, so switching back to this tab sends the event again.
                GameAnalyticsManager.SendDesignEvent("Offers:Open:" + _transactionView.Id);
            }            
        }
    }
}
