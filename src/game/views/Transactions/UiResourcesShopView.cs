/*
 * Builds the resources shop. It takes the converter views in the food and gold categories, sorts
 * them by Order, and creates one selector item per view in either the gold grid or the food grid.
 * Each item's availability, the result of its converter's Check, is stored in a per-category
 * dictionary. When an item reports it became unavailable, ChangeActive updates that dictionary and
 * either hides the item or, when it is the third unavailable one, keeps it visible with its icons
 * disabled. UpdateView and SetActiveDragCamera pass through to every item in both dictionaries.
 */
using System.Collections.Generic;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.transactions;
using UniLinq;
using UnityEngine;

namespace Assets.game.views.Transactions
{
    public class UiResourcesShopView : UiBaseShopView
    {
        private UIGrid _gridGold;
        private UIGrid _gridFood;
        /// <summary>
        /// Maps each created gold item to whether its converter passed Check; how many values are
        /// false decides whether a newly unavailable item is hidden or shown as a disabled
        /// placeholder.
        /// </summary>
        private readonly Dictionary<UiTransactionItemsSelector, bool> _goldItems = new Dictionary<UiTransactionItemsSelector, bool>();
        private readonly Dictionary<UiTransactionItemsSelector, bool> _foodItems = new Dictionary<UiTransactionItemsSelector, bool>();

        public override void Init(StateManager stateManager, Dictionary<string, object> param)
        {
            base.Init(stateManager, param);

            _gridGold = param.ContainsKey("grid_gold") ? param["grid_gold"] as UIGrid : null;
            _gridFood = param.ContainsKey("grid_food") ? param["grid_food"] as UIGrid : null;
            // The base class's grid points at the food grid, but gold items are added to _gridGold
            // directly below.
            GridItems = _gridFood;
            foreach (var view in _stateManager.Views.ConvertersView)
            {
                if (view.Value.Category == "food" || view.Value.Category == "gold")
                    _views.Add(view.Value);
            }
            // Insertion sort by ascending Order, in place. It is stable, so views with equal Order
            // keep their enumeration order; for example, Orders 3, 1, 2 end as 1, 2, 3.
            for (int i = 1; i < _views.Count; i++)
            {
                var tmpMassivView = _views[i];
                int j;
                for (j = i - 1; j >= 0 && _views[j].Order > tmpMassivView.Order; j--)
                {
                    _views[j + 1] = _views[j];
                }
                _views[j + 1] = tmpMassivView;
            }

            HeadLabel = Localization.Get("ui-shop_resources_head");

            // Every gold item shares this one gold limited-resource view; the food items get the
            // food view at the second loop.
            var limitablePlayerResource = _stateManager.Views.LimitedResourcesView["gold"];
            var countForCharge = 0;
            foreach (var view in _views)
            {
                if (view.Category == "gold")
                {
                    var converter = _stateManager.Player.Converters[view.Id];
                    var item = NGUITools.AddChild(_gridGold.gameObject, _transactionsViewItem).GetComponent<UiTransactionItemsSelector>();
                    item.Init(_stateManager, view, limitablePlayerResource, converter, DraggableCamera);
                    // Items raise ChangeActive later, when their converter's Check result flips.
                    item.OnPriceNotCheck += PriceNotCheck;
                    item.OnChangeActive += ChangeActive;
                    _goldItems[item] = converter.Check();
                    countForCharge++;
                    // countForCharge counts gold items created so far, not unavailable ones. So
                    // only the third gold item in sorted order, when unavailable, stays visible
                    // with its icons disabled; any other unavailable item is hidden and available
                    // items are shown.
                    if (countForCharge == 3 && !_goldItems[item])
                        item.DisableIcons();
                    else
                        item.gameObject.SetActive(_goldItems[item]);
                }
            }
            // Reposition runs after all children exist, so hidden items leave no gaps in the grid.
            _gridGold.Reposition();
            limitablePlayerResource = _stateManager.Views.LimitedResourcesView["food"];
            countForCharge = 0;
            foreach (var view in _views)
            {
                if (view.Category == "food")
                {
                    var converter = _stateManager.Player.Converters[view.Id];
                    var item = NGUITools.AddChild(_gridFood.gameObject, _transactionsViewItem).GetComponent<UiTransactionItemsSelector>();
                    item.Init(_stateManager, view, limitablePlayerResource, converter, DraggableCamera);
                    item.OnPriceNotCheck += PriceNotCheck;
                    item.OnChangeActive += ChangeActive;
                    _foodItems[item] = converter.Check();
                    countForCharge++;
                    if (countForCharge == 3 && !_foodItems[item])
                        item.DisableIcons();
                    else
                        item.gameObject.SetActive(_foodItems[item]);
                }
            }
            _gridFood.Reposition();
        }

        

        /// <summary>
        /// Reacts only when an item becomes unavailable; a true value is ignored, so the dictionary
        /// keeps its old entry and the item is left as it is.
        /// </summary>
        private void ChangeActive(UiTransactionItemsSelector item, bool active)
        {
            if (!active)
            {
                if (item.View.Category == "food")
                {
                    _foodItems[item] = active;
                    var countBusy = 0;
                    foreach (var itemsFood in _foodItems)
                    {
                        if (!itemsFood.Value)
                            countBusy++;
                    }
                    // countBusy includes this item. For example, two items already false plus this
                    // one gives 3, and this item becomes the storage-full placeholder; any other
                    // count hides it.
                    if (countBusy == 3)
                        item.DisableIcons();
                    else
                        item.gameObject.SetActive(active);
                    _gridFood.Reposition();
                }
                if (item.View.Category == "gold")
                {
                    _goldItems[item] = active;
                    var countBusy = 0;
                    foreach (var itemsFood in _goldItems)
                    {
                        if (!itemsFood.Value)
                            countBusy++;
                    }
                    if (countBusy == 3)
                        item.DisableIcons();
                    else
                        item.gameObject.SetActive(active);
                    _gridGold.Reposition();
                }
                // The gold grid is repositioned here whichever category changed.
                _gridGold.Reposition();
            }
        }

        private void PriceNotCheck()
        {
            if (OnPriceNotCheckItem != null)
                OnPriceNotCheckItem();
        }

        /// <summary>
        /// Refreshes the base view first, then every item of both categories.
        /// </summary>
        public override void UpdateView()
        {
            base.UpdateView();
            foreach (var item in _foodItems)
            {
                item.Key.UpdateView();
            }
            foreach (var item in _goldItems)
            {
                item.Key.UpdateView();
            }
        }

        public override void SetActiveDragCamera(bool isActive)
        {
            // The keys are copied into lists because ActivateDragCamera takes a list; both
            // categories receive the same flag.
            ActivateDragCamera(isActive, _goldItems.Keys.ToList());
            ActivateDragCamera(isActive, _foodItems.Keys.ToList());
        }
    }
}
