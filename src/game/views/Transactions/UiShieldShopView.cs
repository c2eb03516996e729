/*
 * Builds the shield shop. It takes the shop action views in the shield category, sorts them by
 * Order, and adds one selector item per view to the base grid. Each item is bound to the player's
 * matching action, to the shared shield time resource and to the fade dialog widgets passed in
 * param. Items are kept in _items so UpdateView and SetActiveDragCamera can reach each one, and
 * their price failures are re-raised through OnPriceNotCheckItem.
 */
using System.Collections.Generic;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;

namespace Assets.game.views.Transactions
{
    public class UiShieldShopView : UiBaseShopView
    {
        private List<UiTransactionItemsSelector> _items;
        public override void Init(StateManager stateManager, Dictionary<string, object> param)
        {
            base.Init(stateManager, param);
            // A missing key gives null, which is passed on unchanged to every item.
            var dialogFade = param.ContainsKey("DialogFade") ? param["DialogFade"] as UnityEngine.GameObject : null;
            var dialogFadeTitle = param.ContainsKey("DialogFadeTitle") ? param["DialogFadeTitle"] as UILabel : null;
            var dialogFadeText = param.ContainsKey("DialogFadeText") ? param["DialogFadeText"] as UILabel : null;

            _items = new List<UiTransactionItemsSelector>();
            foreach (var view in _stateManager.Views.ShopActionsView)
            {
                if (view.Value.Category == "shield")
                    _views.Add(view.Value);
            }

            // The same stable insertion sort by ascending Order as in the resources shop.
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

            HeadLabel = Localization.Get("ui-shield_name");

            var limitablePlayerResource = _stateManager.Views.TimeResourcesView["shield"];
            foreach (var view in _views)
            {
                var action = _stateManager.Player.Actions[view.Id];
                // GridItems is read here, after base.Init has run.
                var item = NGUITools.AddChild(GridItems.gameObject, _transactionsViewItem).GetComponent<UiTransactionItemsSelector>();
                item.Init(_stateManager, view, limitablePlayerResource, action, dialogFade, dialogFadeTitle, dialogFadeText, DraggableCamera);
                item.OnPriceNotCheck += PriceNotCheck;
                _items.Add(item);
            }
            GridItems.Reposition();
        }

        /// <summary>
        /// Forwards an item's failed price check to the shop's listener, if one is attached.
        /// </summary>
        private void PriceNotCheck()
        {
            if (OnPriceNotCheckItem != null)
                OnPriceNotCheckItem();
        }
        
        public override void UpdateView()
        {
            base.UpdateView();
            foreach (var item in _items)
            {
                item.UpdateView();
            }
        }

        public override void SetActiveDragCamera(bool isActive)
        {
            ActivateDragCamera(isActive, _items);
        }
    }
}
