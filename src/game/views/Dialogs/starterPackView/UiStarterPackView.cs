/*
 * Runs the starter-pack offer dialog. Init picks the horizontal or vertical layout, looks up the
 * offer's transaction view and stops if it is inactive. Otherwise it starts a countdown, builds
 * the reward items with a staggered reveal, adds buy and close buttons and opens a tutorial
 * conversation. Orientation changes swap the active layout and move items, labels and buttons into
 * it. A purchase shows a loading dialog, and on success records the order, applies unused
 * transactions, runs a tutorial step and closes. Closing or timing out hides the conversation
 * through HideWithConversation.
 */
using assets.framework.core.factories;
using assets.framework.models.rewards;
using assets.framework.models.time;
using Assets.framework.models.transactions;
using Assets.game.Components;
using Assets.game.logger;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Buttons;
using Assets.game.views.requirements.requirementStrings;
using Assets.game.views.rewards;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.game.views.Dialogs.starterPackView
{
    public class UiStarterPackView : UiDialogController
    {
        public StarterPackOrientationController HorizontalOrientation;
        public StarterPackOrientationController VertikalOrientation;
        /// <summary>
        /// The currently active layout; every placer, grid and label is read through it, so it must
        /// be set before items or buttons are built.
        /// </summary>
        private StarterPackOrientationController _currentOrientation;

        private TransactionView _transactionView;
        private Transaction _transaction;
        private string _transactionViewId;

        private UiConversationController _conversation;
        private UiDialogController _dialogLoader;

        /// <summary>
        /// Offer end as Unix seconds, or -1 when the offer has no end.
        /// </summary>
        private long _tsEnd;
        private List<UiStarterPackItem> _itemList;
        private UiButtonTextController _buyController;
        private UiButtonController _closeController;

        protected override void Init()
        {
            // The flag is written into Param and the layout activated before base.Init runs.
            Param["disableBackground"] = true;
            _currentOrientation = GetOrientation();
            _currentOrientation.gameObject.SetActive(true);
            base.Init();
            _transactionViewId = GetParam<string>("transactionView");
            // The open event is sent before the active check, so inactive offers are counted too.
            GameAnalyticsManager.SendDesignEvent("Offers:Open:" + _transactionViewId);
            var transactionView = StateManager.Views.TransactionsView[_transactionViewId];

            // An inactive offer returns here with no buttons, items, timer or conversation, and
            // without the orientation subscription.
            if (transactionView.Active == false)
            {
                return;
            }

            _transactionView = transactionView;

            _transaction = StateManager.Player.Transactions[_transactionView.Id];
            // Built through the factory keyed by the requirement id, only to read the offer's end
            // time.
            var requirementStringView = (RequirementStringView)
                FactoryManager.Instance.Build(typeof(RequirementStringView), _transactionView.Requirement.Id(),
                    StateManager, _transactionView.Requirement);

            // long.MaxValue is mapped to -1, which UpdateTime treats as having no deadline.
            _tsEnd = requirementStringView.TsEnd == long.MaxValue ? -1 : requirementStringView.TsEnd;
            StartCoroutine(UpdateTime());
            // Both coroutines read _transactionView, _transaction and _tsEnd, which are all set
            // above.
            StartCoroutine(InitItems());


            var buyButtonObj = StateManager.Display.AddChild(_currentOrientation.BuyButtonPlacer, "buy_starter_pack_button");
            _buyController = buyButtonObj.GetComponent<UiButtonTextController>();
            _buyController.Init(StateManager);
            // The old transaction's price fills OldPriceLabel, while the current transaction's
            // price goes on the buy button.
            var oldTransaction = StateManager.Player.Transactions[_transactionView.OldTransactionId];

            _currentOrientation.OldPriceLabel.text = GetPrice(oldTransaction);
            _buyController.PriceLabel.text = GetPrice(_transaction);

            UIEventListener eventListener = UIEventListener.Get(buyButtonObj);
            // Appends to any existing click handlers rather than replacing them.
            eventListener.onClickCustom = eventListener.onClickCustom + OnButtonClick;

            var closeBtnObj = StateManager.Display.AddChild(_currentOrientation.CloseButtonPlacer, "close_button");
            _closeController = closeBtnObj.GetComponent<UiButtonController>();
            _closeController.Init(StateManager);
            UIEventListener eventListener2 = UIEventListener.Get(closeBtnObj);
            eventListener2.onClickCustom = eventListener2.onClickCustom + OnCloseClicked;

            _conversation = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
            {
                {"conversationId", "show_starter_pack"}
            });

            // Deferred to the end of the frame so the table repositions after this frame's layout.
            StartCoroutine(RepositionElements());

            // Removed again in OnDestroyed.
            ScreenInfo.OnOrientationChange = ScreenInfo.OnOrientationChange + OnResolutionChange;
        }

        private StarterPackOrientationController GetOrientation()
        {
            // Any screen that is not horizontal uses the vertical layout.
            return !ScreenInfo.IsHorizontal ? VertikalOrientation : HorizontalOrientation;
        }

        private void OnResolutionChange()
        {
            // The old layout is deactivated before the new one is activated, so when both resolve
            // to the same object it ends up active.
            var prevOrientation = _currentOrientation;
            if (prevOrientation != null)
            {
                prevOrientation.gameObject.SetActive(false);
            }

            _currentOrientation = GetOrientation();
            _currentOrientation.gameObject.SetActive(true);

            // Items, labels and buttons only move when a layout was active before.
            if (prevOrientation != null)
            {
                foreach (var item in _itemList)
                {
                    // In the vertical layout, non-booster items go to the additional grid;
                    // everything else, and every item in the horizontal layout, goes to the main
                    // grid, which is flagged to reposition.
                    if (!ScreenInfo.IsHorizontal && item.IsAditionalItem)
                    {
                        item.OnChangeOrientation(
                          _currentOrientation.AdditionalItemsGrid.transform);
                        _currentOrientation.AdditionalItemsGrid.repositionNow = true;
                    }
                    else
                    {
                        item.OnChangeOrientation(
                         _currentOrientation.ItemsGrid.transform);
                        _currentOrientation.ItemsGrid.repositionNow = true;
                    }
                }



                // Each layout has its own labels, so the current text is copied over; the timer
                // then writes into whichever layout is current.
                _currentOrientation.OldPriceLabel.text = prevOrientation.OldPriceLabel.text;
                _currentOrientation.TimeLabel.text = prevOrientation.TimeLabel.text;

                _buyController.OnChangeOrientation(_currentOrientation.BuyButtonPlacer);
                _closeController.OnChangeOrientation(_currentOrientation.CloseButtonPlacer);
            }


        }




        /// <summary>
        /// Asks the payments manager for the transaction's price as a display string.
        /// </summary>
        private string GetPrice(Transaction transaction)
        {
            return StateManager.PaymentsManager.GetItemPrice(transaction.Id);
        }

        private IEnumerator RepositionElements()
        {
            // Waits for the end of the frame before laying out the profit table.
            yield return new WaitForEndOfFrame();
            _currentOrientation.ProffitTable.Reposition();
        }

        private IEnumerator InitItems()
        {
            _itemList = new List<UiStarterPackItem>();
            // The offer's reward is cast to CompositeReward; each of its parts becomes one item.
            var compositeReward = _transaction.Reward as CompositeReward;
            float i = 0;
            foreach (var reward in compositeReward.Rewards)
            {
                // i counts shown items only and is compared with the full reward count. The first
                // and last get the layout's ScaleFactor, and only the last gets the bonus caption,
                // light and Rotate; with four visible rewards, 0 and 3 are enlarged and 3 is
                // highlighted.
                var scaleFactor = i == 0 || i == compositeReward.Rewards.Count() - 1
                    ? _currentOrientation.ScaleFactor
                    : Vector2.one;
                var showBonus = i == compositeReward.Rewards.Count() - 1;
                var showLight = i == compositeReward.Rewards.Count() - 1;
                var rotate = i == compositeReward.Rewards.Count() - 1 ? _currentOrientation.Rotate : 0;
                var rewardView =
                    (RewardView)
                        FactoryManager.Instance.Build(typeof(RewardView), reward.Type, StateManager,
                            reward);

                if (rewardView.Hidden)
                {
                    continue;
                }

                // Any reward without a booster id counts as additional.
                var isAditional = string.IsNullOrEmpty(rewardView.BoosterId);

                var parent = isAditional && !ScreenInfo.IsHorizontal ?
                  _currentOrientation.AdditionalItemsGrid.gameObject : _currentOrientation.ItemsGrid.gameObject;
                var starterPackItemView =
                    StateManager.Display.AddChild(parent, "UiStarterPackItem", false).GetComponent<UiStarterPackItem>();
                starterPackItemView.IsAditionalItem = isAditional;
                starterPackItemView.Init(StateManager, rewardView, reward, scaleFactor, showLight, showBonus, rotate);
                _itemList.Add(starterPackItemView);
                i++;

            }

            // The additional grid is only used in the vertical layout.
            _currentOrientation.ItemsGrid.Reposition();
            if (!ScreenInfo.IsHorizontal) {
                _currentOrientation.AdditionalItemsGrid.Reposition();
            }

            // Items are hidden after layout and then shown one every 0.1 seconds, each with its
            // animation and particles restarted; five items finish after 0.5 seconds.
            foreach (var starterPackItemView in _itemList)
            {
                starterPackItemView.gameObject.SetActive(false);
            }

            foreach (var starterPackItemView in _itemList)
            {
                yield return new WaitForSeconds(0.1F);
                starterPackItemView.gameObject.SetActive(true);
                starterPackItemView.Animation.Play();
                starterPackItemView.ResetParticles();
            }


        }

        private void OnButtonClick(GameObject go)
        {
            // Leaves fullscreen at the current size before starting the purchase.
            if (Screen.fullScreen)
            {
                Screen.SetResolution(Screen.width, Screen.height, false);
            }
            // The loading dialog stays open until OnSuccess or OnError hides it.
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
            StateManager.PaymentsManager.BuyItem(_transaction.Id, OnSuccess, OnError);
            GameAnalyticsManager.SendDesignEvent("Offers:StartBuy:" + _transactionViewId);
        }

        /// <summary>
        /// On failure only the loader is hidden and the response logged; the offer stays open for
        /// another attempt.
        /// </summary>
        private void OnError(string response)
        {
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
            GameLogger.Log("ShowOrderBoxSuccessError -> " + response);
        }

        private void OnSuccess(string orderId)
        {
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
            var transaction = StateManager.Player.Transactions[_transaction.Id];
            // Records the order with an id made of the transaction id followed by the store order
            // id, stamped with the current Unix time in seconds.
            transaction.Add(new TransactionOrder(transaction.Id + orderId, (int)TimeValue.GetUnixTime()));
            StateManager.Player.UnusedTransactions.UseTransactions();
            GameLogger.Log("ShowOrderBoxSuccess OrderId -> " + orderId);
            // Unity's object truth test is false when the conversation was never created or has
            // been destroyed.
            if (_conversation)
            {
                _conversation.Hide();
            }
            GameAnalyticsManager.SendDesignEvent("Offers:Bought:" + _transactionViewId);
            var action = StateManager.Player.Actions["tutorial_visual_step_start_pack_buy"];
            // The tutorial step runs only when both its requirement and its price checks pass.
            if (action.Requirement.Check() && action.Price.Check())
            {
                action.Make();
            }
            Hide();
        }

        private IEnumerator UpdateTime()
        {
            // Without a deadline the timer label is cleared once and never updated.
            if (_tsEnd == -1)
            {
                _currentOrientation.TimeLabel.text = string.Empty;
            }

            // Ticks once per second while the offer's requirement holds, and closes the dialog
            // once it fails; for example 3725 seconds left shows 01:02:05.
            while (_transactionView.Requirement.Check())
            {
                if (_tsEnd != -1)
                {
                    var time = _tsEnd - (int)TimeValue.GetUnixTime();
                    _currentOrientation.TimeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", time / 3600, (time / 60) % 60, time % 60);
                }
                yield return new WaitForSeconds(1F);
            }

            HideWithConversation();
        }

        public override void OnCloseClicked(GameObject go)
        {
            // Closing also advances the matching tutorial step when allowed, then uses the same
            // teardown as a timeout.
            var action = StateManager.Player.Actions["tutorial_visual_step_start_pack_close"];
            if (action.Requirement.Check() && action.Price.Check())
            {
                action.Make();
            }
            HideWithConversation();
        }

        private void HideWithConversation()
        {
            if (_conversation)
            {
                var conversation = _conversation;
                // Reports the close to the conversation, then attaches UiDelayHideConversation
                // with phrase 1 of show_starter_pack instead of hiding the conversation directly.
                conversation.CheckPassCondition("starter_pack_close");
                var tutorialConversation = StateManager.Views.ConversationsView["show_starter_pack"];
                var phrase = tutorialConversation.ConversationPhrases["1"];

                _conversation.gameObject.AddComponent<UiDelayHideConversation>().Init(StateManager, phrase);
            }
            Hide();
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            // Removes the handler added in Init, so orientation changes no longer reach this
            // destroyed dialog.
            ScreenInfo.OnOrientationChange = ScreenInfo.OnOrientationChange - OnResolutionChange;
        }
    }
}
