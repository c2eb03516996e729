/*
 * Wraps one shop entry that exists as three layout variants: a horizontal and a vertical mobile
 * layout, plus IpadItem for non-mobile screens. It passes setup calls to the item-view component
 * on each variant that can be shown on this device. Each Init overload configures both mobile
 * variants on mobile, or only IpadItem otherwise, hooks the child's events, then calls InnerInit
 * to show the variant that matches the screen. Child events are re-raised through this object's
 * own actions with the selector as sender, so listeners need not know which variant fired.
 * UpdateView re-reads the orientation to swap the mobile variants.
 */
using System;
using Assets.framework.models.converters;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.rewards;
using UnityEngine;

namespace Assets.game.views.Transactions
{
	public class UiTransactionItemsSelector : MonoBehaviour 
	{
		/// <summary>
		/// Each variant must carry the item-view component that the chosen Init overload looks up
		/// with GetComponent, or that call gets null.
		/// </summary>
		public GameObject IpadItem;
        public GameObject MobileItemHorizontal;
        public GameObject MobileItemVertical;

        /// <summary>
        /// Raised with the selector as sender after a UiTransactionsItemView variant reports a
        /// successful purchase.
        /// </summary>
        public Action<Assets.framework.models.transactions.Transaction, UiTransactionItemsSelector> OnBuyCrystalsAction;
        public Action OnPriceNotCheck;
        public Action<UiTransactionItemsSelector, bool> OnChangeActive;
		/// <summary>
		/// Set by InnerInit; it is null after the daily-bonus Init, which passes no view.
		/// </summary>
		public TransactionView View { get; private set; }

		/// <summary>
		/// Leaves exactly one variant active: on mobile the horizontal or vertical one, chosen by
		/// ScreenInfo.IsHorizontal, otherwise IpadItem. Both mobile variants stay configured, so
		/// UpdateView can swap them without running Init again.
		/// </summary>
		private void InnerInit(TransactionView view = null)
		{
		    View = view;
            MobileItemHorizontal.gameObject.SetActive(ScreenInfo.IsMobile && ScreenInfo.IsHorizontal);
            MobileItemVertical.gameObject.SetActive(ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal);
            IpadItem.gameObject.SetActive(!ScreenInfo.IsMobile);
		}

		/// <summary>
		/// For purchasable transactions: sets up UiTransactionsItemView on each variant used on
		/// this device and routes its purchase callback to OnBuyCrystals. Both mobile variants get
		/// the same data, so either one can be shown.
		/// </summary>
		public void Init(StateManager stateManager, TransactionView view, Assets.framework.models.transactions.Transaction transaction, Assets.game.modelsView.resources.ResourceView resourceView, bool showBestDeal, UIDraggableCamera draggableCamera)
		{
		    if (ScreenInfo.IsMobile)
		    {
		        MobileItemHorizontal.GetComponent<UiTransactionsItemView>().Init(stateManager, view, transaction, resourceView, showBestDeal, draggableCamera);
                MobileItemHorizontal.GetComponent<UiTransactionsItemView>().OnBuyCrystalsAction += OnBuyCrystals;
                MobileItemVertical.GetComponent<UiTransactionsItemView>().Init(stateManager, view, transaction, resourceView, showBestDeal, draggableCamera);
                MobileItemVertical.GetComponent<UiTransactionsItemView>().OnBuyCrystalsAction += OnBuyCrystals;
		    }
		    else
		    {
		        IpadItem.GetComponent<UiTransactionsItemView>().Init(stateManager, view, transaction, resourceView, showBestDeal, draggableCamera);
                IpadItem.GetComponent<UiTransactionsItemView>().OnBuyCrystalsAction += OnBuyCrystals;
		    }

			// The non-mobile branch never touches the mobile variants; InnerInit hides them here.
			InnerInit(view);
		}

	    /// <summary>
	    /// For shop actions: sets up UiShopActionItemView, passing the dialog-fade objects through,
	    /// and forwards its price-check failure through PriceNotCheck.
	    /// </summary>
	    public void Init(StateManager stateManager, TransactionView view,  Assets.game.modelsView.resources.ResourceView resourceView, Assets.framework.models.actions.Action action, GameObject dialogFade, UILabel dialogFadeTitle, UILabel dialogFadeText, UIDraggableCamera draggableCamera)
	    {
	        if (ScreenInfo.IsMobile)
	        {
                MobileItemHorizontal.GetComponent<UiShopActionItemView>().Init(stateManager, view,  resourceView, action, dialogFade, dialogFadeTitle, dialogFadeText, draggableCamera);
                MobileItemHorizontal.GetComponent<UiShopActionItemView>().OnPriceNotCheck += PriceNotCheck;
                MobileItemVertical.GetComponent<UiShopActionItemView>().Init(stateManager, view, resourceView, action, dialogFade, dialogFadeTitle, dialogFadeText, draggableCamera);
                MobileItemVertical.GetComponent<UiShopActionItemView>().OnPriceNotCheck += PriceNotCheck;
	        }
	        else
	        {
                IpadItem.GetComponent<UiShopActionItemView>().Init(stateManager, view, resourceView, action, dialogFade, dialogFadeTitle, dialogFadeText, draggableCamera);
                IpadItem.GetComponent<UiShopActionItemView>().OnPriceNotCheck += PriceNotCheck;
	        }

            InnerInit(view);
	    }

        /// <summary>
        /// For converters: sets up UiShopConverterItemView and forwards both its active-state
        /// changes and its price-check failures.
        /// </summary>
        public void Init(StateManager stateManager, TransactionView view, Assets.game.modelsView.resources.ResourceView resourceView, Converter converter, UIDraggableCamera draggableCamera)
	    {
	        if (ScreenInfo.IsMobile)
	        {
                MobileItemHorizontal.GetComponent<UiShopConverterItemView>().Init(stateManager, view, resourceView, converter, draggableCamera);
                MobileItemHorizontal.GetComponent<UiShopConverterItemView>().OnChangeActive += ChangeActive;
                MobileItemHorizontal.GetComponent<UiShopConverterItemView>().OnPriceNotCheck += PriceNotCheck;
                MobileItemVertical.GetComponent<UiShopConverterItemView>().Init(stateManager, view, resourceView, converter, draggableCamera);
                MobileItemVertical.GetComponent<UiShopConverterItemView>().OnChangeActive += ChangeActive;
                MobileItemVertical.GetComponent<UiShopConverterItemView>().OnPriceNotCheck += PriceNotCheck;
	        }
	        else
	        {
                IpadItem.GetComponent<UiShopConverterItemView>().Init(stateManager, view, resourceView, converter, draggableCamera);
                IpadItem.GetComponent<UiShopConverterItemView>().OnChangeActive += ChangeActive;
                IpadItem.GetComponent<UiShopConverterItemView>().OnPriceNotCheck += PriceNotCheck;
	        }

            InnerInit(view);
	    }

        /// <summary>
        /// For daily bonuses: no events are hooked, and InnerInit gets no view, so View ends up
        /// null.
        /// </summary>
        public void Init(StateManager stateManager, Assets.framework.models.actions.Action dailyBonus, Assets.game.modelsView.resources.ResourceView resourveView, int number, UIDraggableCamera draggableCamera)
        {
            if (ScreenInfo.IsMobile)
	        {
                MobileItemHorizontal.GetComponent<UiDailyBonusItemView>().Init(stateManager, dailyBonus, resourveView, number, draggableCamera);
                MobileItemVertical.GetComponent<UiDailyBonusItemView>().Init(stateManager, dailyBonus, resourveView, number, draggableCamera);
	        }
	        else
	        {
                IpadItem.GetComponent<UiDailyBonusItemView>().Init(stateManager, dailyBonus, resourveView, number, draggableCamera);
	        }

            InnerInit();
        }

        /// <summary>
        /// Drops the child sender and passes this selector instead, so listeners receive the
        /// selector rather than the inner variant.
        /// </summary>
        private void ChangeActive(UiShopConverterItemView uiShopConverterItemView, bool b)
        {
            if(OnChangeActive != null) OnChangeActive.Invoke(this, b);
        }

	    /// <summary>
	    /// Needs UiTransactionsItemView on the variants, which holds only when the transaction Init
	    /// is the overload in use.
	    /// </summary>
	    public void ShowBestDeal(bool show)
	    {
	        if (ScreenInfo.IsMobile)
	        {
	            MobileItemHorizontal.GetComponent<UiTransactionsItemView>().ShowBestDeal(show);
                MobileItemVertical.GetComponent<UiTransactionsItemView>().ShowBestDeal(show);
	        }
	        else
	        {
	            IpadItem.GetComponent<UiTransactionsItemView>().ShowBestDeal(show);
	        }
	    }

        /// <summary>
        /// Does nothing off mobile. On mobile it re-reads ScreenInfo.IsHorizontal; for example, in
        /// portrait only MobileItemVertical stays active.
        /// </summary>
        public void UpdateView()
        {
            if (!ScreenInfo.IsMobile) return;
            MobileItemHorizontal.gameObject.SetActive(ScreenInfo.IsHorizontal);
            MobileItemVertical.gameObject.SetActive(!ScreenInfo.IsHorizontal);  
        }

        private void OnBuyCrystals(Assets.framework.models.transactions.Transaction transaction, UiTransactionsItemView uiTransactionsItemView)
        {
            if(OnBuyCrystalsAction != null)OnBuyCrystalsAction.Invoke(transaction, this);
        }

        private void PriceNotCheck()
        {
            if(OnPriceNotCheck != null) OnPriceNotCheck.Invoke();
        }

        /// <summary>
        /// Looks up UiShopConverterItemView, so it fits only entries set up through the converter
        /// Init.
        /// </summary>
        public void DisableIcons()
        {
            if(ScreenInfo.IsMobile)
            {
                MobileItemHorizontal.GetComponent<UiShopConverterItemView>().DisableIcons();
                MobileItemVertical.GetComponent<UiShopConverterItemView>().DisableIcons();
            }
            else
            {
                IpadItem.GetComponent<UiShopConverterItemView>().DisableIcons();
            }
        }

	    private void OnDestroy()
	    {
	    }
	}
}
