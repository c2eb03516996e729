/*
 * Builds the crystals tab: Init picks which transactions to show, sorts them by Order, creates one
 * card per visible transaction and runs a countdown label while the player's "crystals_x2" time
 * resource has not expired. Special (limited) and sale transactions are shown in place of the
 * regular transaction named by their NextTransactionId. When a purchase uses up a special or a
 * sale no longer qualifies, OnBuyResourceAction swaps that card for one showing the next
 * transaction. The countdown Timer lives from Init until it expires or DestroyShop disposes it.
 */
using System.Collections.Generic;
using assets.framework.models.time;
using Assets.framework.models.resources.timeResources;
using Assets.framework.models.transactions;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.transactions;
using UnityEngine;

namespace Assets.game.views.Transactions
{
    public class UiCrystalsShopView : UiBaseShopView
    {
        private List<UiTransactionItemsSelector> Items;
        private UILabel _crystalsTimer;
        private Timer _timerCrystalsTimer;
        private TimeResource _timeResource;
        private bool _isActive;
        private GameObject _crystalsTimerGo;

        public override void Init(StateManager stateManager, Dictionary<string, object> param)
        {
            base.Init(stateManager, param);
            _crystalsTimer = param["CrystalsTimer"] as UILabel;
            _crystalsTimerGo = param["CrystalsTimerGo"] as GameObject;

            // Amount of this time resource is compared with the current Unix time, so it acts as
            // an expiry timestamp; if it is already in the past the countdown stays hidden and no
            // timer starts.
            _timeResource = _stateManager.Player.TimeResources["crystals_x2"];

            if (_timeResource.Amount < TimeValue.GetUnixTime())
            {
                _crystalsTimer.enabled = false;
                _crystalsTimerGo.SetActive(false);
                _isActive = false;
            }
            else
            {
                _isActive = true;
                _crystalsTimerGo.SetActive(true);
                _timerCrystalsTimer = Timer.Create(1f, OnUpdateTime, false);
            }

            Items = new List<UiTransactionItemsSelector>();
            var specialTransactions = new List<TransactionView>();
            // Pass one: active, non-offer sale transactions whose requirement currently passes
            // become specials, in any category.
            foreach (var transactionViewPair in _stateManager.Views.TransactionsView)
            {
                if (!transactionViewPair.Value.Active || transactionViewPair.Value.IsOffer || !transactionViewPair.Value.Sale ||
                        !transactionViewPair.Value.Requirement.Check())
                {
                    continue;
                }
                
                specialTransactions.Add(transactionViewPair.Value);
            }

            // Pass two adds non-sale Special transactions the player has used fewer times than
            // LimitPurchases. Only the first one met for each NextTransactionId is kept, including
            // a sale from pass one that shares it.
            foreach (var transactionViewPair in _stateManager.Views.TransactionsView)
            {
                if (!transactionViewPair.Value.Active || transactionViewPair.Value.IsOffer || transactionViewPair.Value.Sale)
                {
                    continue;
                }

                var usedTimes = _stateManager.Player.UsedTransactions.Transactions[transactionViewPair.Value.Id].Count;
                if (transactionViewPair.Value.Special && usedTimes < transactionViewPair.Value.LimitPurchases)
                {
                    var isAdd = false;
                    foreach (var specialTransactionView in specialTransactions)
                    {
                        if (specialTransactionView.NextTransactionId != transactionViewPair.Value.NextTransactionId)
                        {
                            continue;
                        }
                        isAdd = true;
                        break;
                    }
                    if (!isAdd)
                    {
                        specialTransactions.Add(transactionViewPair.Value);
                    }
                }
            }

            // Pass three keeps ordinary crystals transactions and drops any one that a special
            // names as its NextTransactionId. The special's card takes its place.
            foreach (var transactionViewPair in _stateManager.Views.TransactionsView)
            {

                if (transactionViewPair.Value.Category != "crystals")
                {
                    continue;
                }

                if (transactionViewPair.Value.Special || !transactionViewPair.Value.Active || transactionViewPair.Value.IsOffer || transactionViewPair.Value.Sale)
                {
                    continue;
                }
                
                bool isSpecial = false;
                foreach (var specialTransaction in specialTransactions)
                {
                    if (specialTransaction.NextTransactionId == transactionViewPair.Value.Id)
                    {
                        isSpecial = true;
                    }
                }

                if (!isSpecial)
                {
                    _views.Add(transactionViewPair.Value);
                }
            }

            // Specials go after the regular ones, and the sort below sets their final position.
            _views.AddRange(specialTransactions);

            //Сортировка
            for (var i = 1; i < _views.Count; i++)
            {
                var item = _views[i];
                var j = i - 1;
                while (j >= 0 && _views[j].Order > item.Order)
                {
                    _views[j + 1] = _views[j];
                    j--;
                }
                _views[j + 1] = item;          
            }

            HeadLabel = Localization.Get("ui-crystals_name");
            
            var resourceView = _stateManager.Views.StaticResourcesView["crystals"];

            var itemNumber = 0;
            foreach (var view in _views)
            {                
                // Requirement is checked again here, so a regular transaction that fails it gets
                // no card even though it is in _views.
                if (view.IsOffer || !view.Requirement.Check())
                {
                    continue;
                }
                var transaction = _stateManager.Player.Transactions[view.Id];
                // Ordinary transactions use the plain prefab; specials and sales use the special
                // prefab.
                var newItem = !view.Special && !view.Sale ? _transactionsViewItem : _transactionsViewItemSpecial;

                var createdItem = NGUITools.AddChild(GridItems.gameObject, newItem);
                var item = createdItem.GetComponent<UiTransactionItemsSelector>();
                // The flag passed here is true only when no specials or sales were found, the same
                // test OnBuyResourceAction later applies through ShowBestDeal.
                item.Init(_stateManager, view, transaction, resourceView, specialTransactions.Count == 0, DraggableCamera);
                item.OnBuyCrystalsAction += OnBuyResourceAction;
                // Only created cards are counted, so the name prefixes run 0,1,2 without gaps even
                // when views are skipped.
                item.name = itemNumber + "_" + item.name ;
                Items.Add(item);
                itemNumber++;
            }
            GridItems.Reposition(); 
        }

        public override void DestroyShop()
        {
            base.DestroyShop();
            if (_timerCrystalsTimer != null)
            {
                _timerCrystalsTimer.Dispose();
            }
            _timerCrystalsTimer = null;
  
        }

        public override void SetActiveTab(bool active)
        {
            base.SetActiveTab(active);
            _crystalsTimer.enabled = active && _isActive;
            _crystalsTimerGo.SetActive(active && _isActive);
        }

        private void OnUpdateTime()
        {
            // Remaining seconds until the boost expires; e.g. Amount 1060 at Unix time 1000 shows
            // 60 seconds through GetTimeString.
            var time = _timeResource.Amount - TimeValue.GetUnixTime();
            if (time <= 0)
            {
                // At zero the timer is disposed and the label hidden for good, and _isActive false
                // keeps SetActiveTab from showing it again.
                if (_timerCrystalsTimer != null)
                {
                    _timerCrystalsTimer.Dispose();
                }
                _timerCrystalsTimer = null;
                _isActive = false;

                _crystalsTimerGo.SetActive(_isActive);
                _crystalsTimer.enabled = false;
                return;
            }
            
            _crystalsTimer.text = GameHelper.GetTimeString(time);
        }

        public override void UpdateView()
        {
            base.UpdateView();

            foreach (UiTransactionItemsSelector item in Items)
            {
                item.UpdateView();
            }
        }

        /// <summary>
        /// Runs after a card's purchase. &amp;&amp; binds before ||, so the card is replaced when a
        /// special has reached its limit or a sale's requirement no longer passes; otherwise
        /// nothing changes.
        /// </summary>
        private void OnBuyResourceAction(Transaction transaction, UiTransactionItemsSelector uiTransactionView)
        {
            var resourceView = _stateManager.Views.StaticResourcesView["crystals"];

            var viewItem = _stateManager.Views.TransactionsView[transaction.Id];
            var usedTimes = _stateManager.Player.UsedTransactions.Transactions[viewItem.Id].Count;
            if (viewItem.Special && usedTimes >= viewItem.LimitPurchases || viewItem.Sale && !viewItem.Requirement.Check())
            {
                var newView = _stateManager.Views.TransactionsView[viewItem.NextTransactionId];
                var newTransaction = _stateManager.Player.Transactions[newView.Id];

                // Counts specials across all transactions that still have purchases left; if none
                // remain, every remaining card is told to show its best-deal mark.
                var bestDealCounter = 0;
                foreach (var transactionsViewPair in _stateManager.Views.TransactionsView)
                {
                    var newUsedTimes = _stateManager.Player.UsedTransactions.Transactions[transactionsViewPair.Value.Id].Count;
                    if (transactionsViewPair.Value.Special && newUsedTimes < transactionsViewPair.Value.LimitPurchases)
                    {
                        bestDealCounter++;
                    }                    
                }

                // The old card's name is kept for the replacement, so its numeric prefix, and with
                // it its place among the named cards, carries over.
                var createdItemName = uiTransactionView.gameObject.name;
                NGUITools.Destroy(uiTransactionView.gameObject);
                Items.Remove(uiTransactionView);
                // If the next transaction is inactive the card is only destroyed and its selector
                // is dropped from Items.
                if (newView.Active)
                {
                    //создаем новый итем
                    var createdItem = NGUITools.AddChild(GridItems.gameObject, _transactionsViewItem);
                    var item = createdItem.GetComponent<UiTransactionItemsSelector>();
                    item.Init(_stateManager, newView, newTransaction, resourceView, true, DraggableCamera);
                    item.name = createdItemName;
                    //заменяем его в литсе
                    Items.Remove(uiTransactionView);
                    Items.Add(item);
                }
                foreach (var item in Items)
                {
                    item.ShowBestDeal(bestDealCounter == 0);
                }
                GridItems.Reposition();
            }
        }

        public override void SetActiveDragCamera(bool isActive)
        {
            ActivateDragCamera(isActive, Items);
        }
    }
}
