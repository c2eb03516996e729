/*
 * Dialog model that asks to unlock a hero for a fixed price, supplying title, question text,
 * amount, icons and an affordability colour to the view. It never spends the price itself.
 * Confirming with enough funds only reports true, while lacking funds opens the crystal shop; when
 * that closes, the model refreshes the colour and reports false.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.models.prices;
using Assets.game;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Prices;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UiBuyHeroForCrystalsDialog : IDialogModel, IDynamicResourceDialogModel
	{
		private readonly Dictionary<string, object> _params;
		private readonly StateManager _stateManager;
		private readonly Price _price;
		
		public UiBuyHeroForCrystalsDialog(StateManager stateManager, Price price, string description)
		{
			_stateManager = stateManager;
			_price = price;
			_params = new Dictionary<string, object>();

			_params["title"] = Localization.Get("ui-tavern_unlock_a_hero");
			// The caller's description becomes a question by appending a question mark.
			_params["description"] = description + "?";

			// The static price view gives both the displayed amount and the icon keys resolved
			// through ContentsView.
			StaticResourcePriceView staticResourcePriceView = (StaticResourcePriceView)FactoryManager.Instance.Build<StateManager, Price>(typeof(StaticResourcePriceView), price.Type, _stateManager, price);

			_params["neededResourceAmount"] = staticResourcePriceView.Amount;
			_params["neededResourceContentView_Small"] = _stateManager.Views.ContentsView[staticResourcePriceView.IconSmall];
			_params["neededResourceContentView_Medium"] = _stateManager.Views.ContentsView[staticResourcePriceView.IconMedium];
			_params["neededResourceContentView_Large"] = _stateManager.Views.ContentsView[staticResourcePriceView.IconLarge];
			// White when the price is already affordable, red otherwise; this is recomputed when
			// the shop closes.
			_params["neededResourceColor"] = _price.Check() ? Color.white : Color.red;
		}

        public Action<bool> OnConfirmedAction { get; set; }

        public Action OnColorChangedAction { get; set; }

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
            // Confirmation rests on the price check alone, and nothing is deducted here.
            if (_price.Check())
            {
                if (OnConfirmedAction != null) {
                    OnConfirmedAction(true);
                }
            }
            else
            {
                // A new shop window opens on each unaffordable confirm, each with its own close
                // subscription.
                var buyCrystalsWindow = _stateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile", new Dictionary<string, object>()
                {
                    {"resourceView", "crystals"}
                });
                buyCrystalsWindow.OnDestroyedDialog += OnDestroyedCrystalWindow;
            }
 		}
		
		public void Destroy()
		{
            OnConfirmedAction = null;
            OnColorChangedAction = null;
 		}
		
		private void OnDestroyedCrystalWindow()
		{
			GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("buy_for_crystals", "to_hero", false);
            // The result is false even if the shop made the price affordable, so the view learns
            // of that only from the new colour.
            _params["neededResourceColor"] = _price.Check() ? Color.white : Color.red;

            if (OnColorChangedAction != null) {
                OnColorChangedAction();
            }

            if (OnConfirmedAction != null) {
                OnConfirmedAction(false);
            }
 		}
	}
}
