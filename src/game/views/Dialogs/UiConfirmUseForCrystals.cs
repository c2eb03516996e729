/*
 * Dialog model for spending a fixed price, with a description key supplied by the caller. Init
 * fills the view parameters once, from a price view built through FactoryManager, and colours the
 * amount red when the price can't be paid now. OnConfirm reports true when Price.Check passes;
 * otherwise it opens the transactions window. When that window closes, the amount is recoloured,
 * OnColorChangedAction is raised, and then false is reported.
 */
using System;
using System.Collections.Generic;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Prices;
using assets.framework.models.prices;
using assets.framework.core.factories;

namespace Assets.game.views.Dialogs
{
	public class UiConfirmUseForCrystals : IDialogModel, IDynamicResourceDialogModel
	{
        private Dictionary<string, object> _params;
        private StateManager _stateManager;
        /// <summary>
        /// Localization key, translated in Init.
        /// </summary>
        private readonly string _description;
        private Price _price;

        public UiConfirmUseForCrystals(StateManager stateManager, string description, Price price)
        {
            _stateManager = stateManager;
            _description = description;
            _price = price;
			_params = new Dictionary<string, object>();
            Init();
        }

		public Action<bool> OnConfirmedAction
		{
			get;
			set;
		}

		public Action OnColorChangedAction
		{
			get;
			set;
		}

        protected void Init()
        {
            StaticResourcePriceView priceViewSpending = (StaticResourcePriceView)FactoryManager.Instance.Build<StateManager, Price>(typeof(StaticResourcePriceView),
            _price.Type, _stateManager, _price);
            _params["title"] = Localization.Get("ui-spend_crystals");
            _params["description"] = Localization.Get(_description);
            // The cast in GetAmount only succeeds if this value is boxed as an int.
            _params["neededResourceAmount"] = priceViewSpending.Amount;
            _params["neededResourceContentView_Small"] = _stateManager.Views.ContentsView[priceViewSpending.IconSmall];
            _params["neededResourceContentView_Medium"] = _stateManager.Views.ContentsView[priceViewSpending.IconMedium];
            _params["neededResourceContentView_Large"] = _stateManager.Views.ContentsView[priceViewSpending.IconLarge];
            _params["neededResourceColor"] = !_price.Check() ? UnityEngine.Color.red : UnityEngine.Color.white;
        }

        public Dictionary<string, object> GetParams()
		{
			return _params;
		}

		public int GetAmount()
		{
			return (int)_params["neededResourceAmount"];
		}

		public string GetDescription()
		{
            return (string)_params["description"];
		}

		public void OnConfirm()
		{
            // The price is only checked here; nothing in this class deducts it.
            if (_price.Check())
            {
                if (OnConfirmedAction != null) OnConfirmedAction(true);
            }
            else
            {
                var dialog = _stateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile",
                    new Dictionary<string, object> { { "resourceView", "crystals" } }, null);
                dialog.OnDestroyedDialog += OnBankWindowClosed;
            }
		}

		public void Destroy()
		{
			// After this, a later window close still sends analytics and recolours, but no longer
			// reports to the callbacks.
			OnConfirmedAction = null;
			OnColorChangedAction = null;
		}

        private void OnBankWindowClosed()
        {
            GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("confirm_use_for_crystals", "to_use_confirm", false);
            _params["neededResourceColor"] = _price.Check() ? UnityEngine.Color.white : UnityEngine.Color.red;
            if (OnColorChangedAction != null)
            {
                OnColorChangedAction();
            }
            if (OnConfirmedAction != null)
                OnConfirmedAction(false);
        }
		
	}
}
