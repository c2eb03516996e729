/*
 * Base class for one tab of the shop: Init takes a tab button, an item grid, item prefabs and a
 * drag camera from a parameter dictionary, and SetActiveTab switches the tab's look and shows or
 * hides the item area. Tab clicks are passed on through OnTabClicked for the owner to handle.
 * Subclasses override Init to fill the grid, and UpdateView, DestroyShop and SetActiveDragCamera
 * to refresh, clean up and toggle dragging. Init must run before SetActiveTab, because
 * SetActiveTab uses _tab and _itemsPlace.
 */
using System;
using System.Collections.Generic;

using Assets.framework.models.transactions;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Buttons;
using UnityEngine;


namespace Assets.game.views.Transactions
{
    public class UiBaseShopView
    {
        public Action OnPriceNotCheckItem;
        public Action<GameObject> OnTabClicked;
        public string HeadLabel { get; protected set; }
        public UIGrid GridItems { get; protected set; }
        protected GameObject _transactionsViewItem;
        protected GameObject _transactionsViewItemSpecial;
        protected StateManager _stateManager;

        protected List<TransactionView> _views = new List<TransactionView>();
        protected GameObject _itemsPlace;
        protected GameObject _tab;

        protected UIDraggableCamera DraggableCamera;

        public virtual void Init(StateManager stateManager, Dictionary<string, object> param)
        {
            _stateManager = stateManager;
            // A missing key, or a value of the wrong type (because of the as cast), leaves the
            // field null. Only "tabGO" is used right away, so it has to be present.
            GridItems = !param.ContainsKey("grid_items") ? null : param["grid_items"] as UIGrid;
            _itemsPlace = !param.ContainsKey("place_go") ? null : param["place_go"] as GameObject;
            _transactionsViewItem = !param.ContainsKey("prefab") ? null : param["prefab"] as GameObject;
            _transactionsViewItemSpecial = !param.ContainsKey("special_prefab") ? null : param["special_prefab"] as GameObject;
            _tab = !param.ContainsKey("tabGO") ? null : param["tabGO"] as GameObject;
            _tab.GetComponent<UiButtonController>().Init(_stateManager, null);
            DraggableCamera = !param.ContainsKey("ViewPortDragCamera") ? null : param["ViewPortDragCamera"] as UIDraggableCamera;
            // The tab click only raises OnTabClicked and does not select the tab, so the owner
            // decides which tab becomes active.
            UIEventListener.Get(_tab).onClickCustom += OnTabClick;
        }

        public virtual void DestroyShop()
        {
        }

        private void OnTabClick(GameObject go)
        {
            if (this.OnTabClicked != null)
            {
                this.OnTabClicked(go);
            }
        }

        public virtual void SetActiveTab(bool active)
        {
            var tab = _tab.GetComponent<UiTransactionViewButton>();
            if (ScreenInfo.IsMobile)
            {
                tab.ActiveSpriteMobile.enabled = active;
                tab.InactiveSpriteMobile.enabled = !active;
            }
            else
            {
                // Depths keep the icon one step above its background in both states: inactive
                // gives -5 and -4, active gives 5 and 6.
                tab.Background.depth = !active ? -5 : 5;
                tab.Background.color = !active ? Color.gray : Color.white;
                if (tab.Icon != null)
                {
                    tab.Icon.depth = !active ? -4 : 6;
                }
            }
            // On mobile and desktop alike, the icon is greyed when inactive unless the tab sets
            // SaveColor.
            if (!tab.SaveColor && tab.Icon != null)
            {
                tab.Icon.color = !active ? Color.gray : Color.white;
            }            
            // The active tab's collider is off, so it can't be clicked again; only the inactive
            // tabs respond.
            _tab.GetComponent<BoxCollider>().enabled = !active;
            _itemsPlace.SetActive(active);
        }

        public virtual void UpdateView()
        {
        }

        public virtual void SetActiveDragCamera(bool isActive)
        {

        }

        /// <summary>
        /// Helper for the subclasses' SetActiveDragCamera overrides. Each selector holds a
        /// horizontal and a vertical item view, and both drag components are switched together.
        /// </summary>
        protected void ActivateDragCamera(bool isActive, List<UiTransactionItemsSelector> items)
        {
            foreach (var item in items)
            {
                item.MobileItemHorizontal.GetComponent<UiBaseTransactionItemView>().DragCamera.enabled = isActive;
                item.MobileItemVertical.GetComponent<UiBaseTransactionItemView>().DragCamera.enabled = isActive;
            }                
        }
    }
}
