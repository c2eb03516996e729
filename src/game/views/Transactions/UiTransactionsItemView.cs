/*
 * Shop entry for a real-money transaction: it shows the reward amount, icon, optional preview
 * prefab and store price, and runs the purchase. Init stores the transaction and its view and
 * removes other item-view components on the same GameObject, so this is the only one left. It then
 * hands over to the base Init. LoadData fills the visuals from a reward built by FactoryManager.
 * OnBuyResource starts PaymentsManager.BuyItem; on success it records an order on the player's
 * transaction, uses unused transactions, animates and raises OnBuyCrystalsAction.
 */
using System;
using Assets.AssetLib;
using assets.framework.core.factories;
using assets.framework.models.rewards;
using assets.framework.models.time;
using Assets.framework.models.transactions;
using Assets.game.logger;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.rewards;

using UnityEngine;

namespace Assets.game.views.Transactions
{

    public class UiTransactionsItemView : UiBaseTransactionItemView
    {
        public UILabel PopularLabel;
        public UISprite PopularBackground;

        /// <summary>
        /// Raised only from OnSuccess, with this view as the second argument.
        /// </summary>
        public Action<Transaction, UiTransactionsItemView> OnBuyCrystalsAction;

        Transaction _transaction;
        TransactionView _transactionView;

        public void Init(StateManager stateManager, TransactionView view, Transaction transaction, ResourceView resourceView, bool showBestDeal, UIDraggableCamera draggableCamera)
        {
            _transaction = transaction;
            _transactionView = view;

            // Must come after _transactionView is assigned, because ShowBestDeal reads it.
            ShowBestDeal(showBestDeal);

            // The same object may hold the converter, action and daily-bonus item views;
            // destroying them leaves this as the only item view.
            var converterItem = GetComponent<UiShopConverterItemView>();
            if (converterItem != null) Destroy(converterItem);
            var actionItem = GetComponent<UiShopActionItemView>();
            if (actionItem != null) Destroy(actionItem);
            var dailyBonusItem = GetComponent<UiDailyBonusItemView>();
            if (dailyBonusItem != null) Destroy(dailyBonusItem);

            NameLabel.enabled = false;

            base.Init(stateManager, view, resourceView, draggableCamera);
        }

        public void ShowBestDeal(bool show)
        {
            // The badge shows when the view defines a BestDeal and either the caller asks for it
            // or the view is Special; for example, show=false with Special=true still shows it.
            if (_transactionView.BestDeal != null && (show || _transactionView.Special))
            {
                PopularObject.SetActive(true);
                PopularLabel.text = Localization.Get(_transactionView.BestDeal.Text);
                PopularBackground.color = _transactionView.BestDeal.BackgroundColor;
            }
            else
            {
                PopularObject.SetActive(false);
            }
        }

        public override void LoadData()
        {
            PriceSprite.enabled = false;

            // The factory picks the reward view class from the reward's Type.
            var reward = (RewardView) FactoryManager.Instance.Build<StateManager, IReward>(typeof (RewardView), _transaction.Reward.Type, StateManager, _transaction.Reward);
            Amount.AmountLabel.text = GameHelper.GetDigitString(reward.Amount);
            UISprite sprite = Amount.AmountSprite;

            var digit = string.Empty;
            // On a sale with a next transaction, the label splits the amount into that
            // transaction's reward plus the extra. For example, rewards of 120 here and 100 next
            // give the digit strings for 100 and 20 joined by " + ".
            if (_transactionView.Sale && !string.IsNullOrEmpty(_transactionView.NextTransactionId))
            {
                var transaction = StateManager.Player.Transactions[_transactionView.NextTransactionId];
                var nextReward = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), transaction.Reward.Type, StateManager, transaction.Reward);
                digit = GameHelper.GetDigitString(nextReward.Amount) + " + " + GameHelper.GetDigitString(reward.Amount - nextReward.Amount);
            }
            else
            {
                digit = GameHelper.GetDigitString(reward.Amount);
            }

            Amount.AmountLabel.text = digit;

            // IconSmall is a key into ContentsView; the atlas for that content is loaded before
            // the sprite name is set, so the name resolves in that atlas.
            var content = StateManager.Views.ContentsView[reward.IconSmall];

            sprite.atlas = StateManager.Display.LoadAtlas(content);
            sprite.spriteName = content.Sprite;

            if (!string.IsNullOrEmpty(View.ImagePrefab))
            {
                ContentView contentView = StateManager.Views.ContentsView[View.ImagePrefab];
                // The load callback is empty; the prefab is used straight from the return value.
                var prefab = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, 
                    contentView.Source, typeof(GameObject), (obj) =>{
                }) as GameObject;

                // The prefab's local position is read first and applied again after parenting, so
                // the copy keeps that offset inside ResourcePlace at unit scale.
                var localPosition = prefab.transform.localPosition;
                _resourceGo = Instantiate(prefab) as GameObject;
                _resourceGo.transform.parent = ResourcePlace.transform;
                _resourceGo.transform.localScale = Vector3.one;
                _resourceGo.transform.localPosition = localPosition;

                if (ScreenInfo.IsMobile)
                {
                    // Sets the PortraitUI layer on the children of ResourcePlace, which now
                    // include the new copy.
                    NGUITools.SetChildLayer(_resourceGo.transform.parent, LayerMask.NameToLayer("PortraitUI"));
                }

                // Particle systems in the copy are started explicitly.
                var particles = _resourceGo.GetComponentsInChildren<ParticleSystem>();
                foreach (var particle in particles)
                {
                    particle.Play();
                }
            }

            PriceLabel.text = GetPrice(_transaction);
        }

        /// <summary>
        /// The display price comes from PaymentsManager, keyed by transaction id.
        /// </summary>
        private string GetPrice(Transaction transaction)
        {
            return StateManager.PaymentsManager.GetItemPrice(transaction.Id);
        }

        public override void OnBuyResource(GameObject go)
        {
            base.OnBuyResource(go);

            // Leaves fullscreen at the current width and height before the purchase starts.
            if(UnityEngine.Screen.fullScreen)
            {
                Screen.SetResolution(Screen.width, Screen.height, false);
            }

            // Blocks further taps on this item once a purchase has started.
            ItemCollider.enabled = false;

            // Kept in _dialogLoader so that both OnSuccess and OnError can hide it.
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog", null, null);

            StateManager.PaymentsManager.BuyItem(_transaction.Id, OnSuccess, OnError);
        }

        /// <summary>
        /// On failure the response is only logged and the loader hidden.
        /// </summary>
        private void OnError(string response)
        {
            GameLogger.Log("ShowOrderBoxSuccessError -> " + response);

            if (_dialogLoader != null) _dialogLoader.Hide();
        }

        private void OnSuccess(string orderId)
        {
            GameLogger.Log("ShowOrderBoxSuccess OrderId -> " + orderId);

            if (_dialogLoader != null) _dialogLoader.Hide();

            // The order goes on the transaction held in Player.Transactions under the same id. Its
            // order id is the transaction id followed by the store order id, for example "t1" and
            // "99" give "t199", and it is stamped with the current Unix time cast to int.
            Transaction tr = StateManager.Player.Transactions[_transaction.Id];
            tr.Add(new TransactionOrder(tr.Id + orderId, (int)TimeValue.GetUnixTime()));
            
            StateManager.Player.UnusedTransactions.UseTransactions();
            Animate();

            if (OnBuyCrystalsAction != null) OnBuyCrystalsAction.Invoke(_transaction, this);
        }
    }
}
