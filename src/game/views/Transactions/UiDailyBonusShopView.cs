/*
 * Builds the daily bonus tab: Init chooses the daily bonus set that matches the player's version,
 * sorts it by Order and creates one card per bonus in the grid. The cards are kept in Items so
 * UpdateView and SetActiveDragCamera can reach each of them.
 */
using System.Collections.Generic;
using Assets.game.modelsView.dailyBonus;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;

namespace Assets.game.views.Transactions
{
    public class UiDailyBonusShopView : UiBaseShopView
    {
        private List<UiTransactionItemsSelector> Items;

        public override void Init(StateManager stateManager, Dictionary<string, object> param)
        {
            base.Init(stateManager, param);

            HeadLabel = Localization.Get("ui-daily_bonus");

            var resourceView = _stateManager.Views.StaticResourcesView["daily"];

            List<DailyBonusView> views = new List<DailyBonusView>();

            Items = new List<UiTransactionItemsSelector>();            
            // Players for whom the "pve_start_a" version check passes see only bonuses flagged
            // ForPveVersion; all others see only the unflagged ones, so the two sets never mix.
            if (_stateManager.Player.Versions.Check("pve_start_a"))
            {
                foreach (var dailyBonusViewPair in _stateManager.Views.DailyBonusesView)
                {
                    if (!dailyBonusViewPair.Value.ForPveVersion)
                    {
                        continue;
                    }
                    views.Add(dailyBonusViewPair.Value);
                }
            }
            else
            {
                foreach (var dailyBonusViewPair in _stateManager.Views.DailyBonusesView)
                {
                    if (dailyBonusViewPair.Value.ForPveVersion)
                    {
                        continue;
                    }
                    views.Add(dailyBonusViewPair.Value);
                }
            }
            
            //Сортировка
            for (var i = 1; i < views.Count; i++)
            {
                var item = views[i];
                var j = i - 1;
                while (j >= 0 && views[j].Order > item.Order)
                {
                    views[j + 1] = views[j];
                    j--;
                }
                views[j + 1] = item;
            }
            
            var buttonCounter = 0;
            foreach (var view in views)
            {
                // Each view id is looked up in the player's DailyBonus collection, which must
                // contain every id that passed the filter.
                var daily = _stateManager.Player.DailyBonus[view.Id];
                var createdItem = NGUITools.AddChild(GridItems.gameObject, _transactionsViewItem);
                var item = createdItem.GetComponent<UiTransactionItemsSelector>();
                // buttonCounter is the card's index after sorting; it is passed to Init and also
                // used as the name prefix.
                item.Init(_stateManager, daily, resourceView, buttonCounter, DraggableCamera);
                item.name = buttonCounter + "_" + item.name;
                Items.Add(item);
                buttonCounter++;            
            }
        }

        public override void UpdateView()
        {
            base.UpdateView();

            foreach (UiTransactionItemsSelector item in Items)
            {
                item.UpdateView();
            }
        }

        public override void SetActiveDragCamera(bool isActive)
        {
            ActivateDragCamera(isActive, Items);
        }
    }
}
