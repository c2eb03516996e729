/*
 * Dialog model offering to convert crystals into the shortfall of a limited resource needed for a
 * battle. The constructor works out the missing amount and fills a parameter dictionary with
 * texts, converter cost, icons and an affordability colour, which a view reads through GetParams.
 * Confirming either runs the converter and reports success, or opens the crystal shop. When the
 * shop closes, the model re-checks stock, refreshes its parameters and tells the view through the
 * two callbacks. Destroy drops those callbacks.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.models.prices;
using assets.framework.models.resources.limitedResources;
using Assets.game;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Prices.SetAmount;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UiBuyBattleForCrystalsDialog : IDialogModel, IDynamicResourceDialogModel
	{
		private Dictionary<string, object> _params;
		private int _targetAmount;
		private int _requiredАmount;
		private Assets.framework.models.converters.Converter _targetConverter;
		private LimitedResource _targetResource;
		private StateManager _stateManager;
		
		/// <summary>
		/// The dictionary must exist before Init, which writes every key into it.
		/// </summary>
		public UiBuyBattleForCrystalsDialog(StateManager stateManager, LimitedResource targetResource, int requiredАmount)
		{
			_stateManager = stateManager;
			_targetResource = targetResource;
			_requiredАmount = requiredАmount;
			_params = new Dictionary<string, object>();

			Init();
		}
		
		public Action<bool> OnConfirmedAction { get; set; }

        public Action OnColorChangedAction { get; set; }
		
		protected void Init()
		{
			InitTargetResource();
			InitNeededResource();
		}
		
		private void InitTargetResource()
		{
			// Shortfall: with 50 required and 30 held, 20 units are converted. A required amount
			// at or below stock gives zero or a negative value here.
			_targetAmount = _requiredАmount - _targetResource.Amount;

			_params["description"] = string.Format(Localization.Get("ui-buy_missing-resources"), _targetAmount, Localization.Get("ui-"+ _targetResource.Id +"_name_1"));
			_params["title"] = string.Format(Localization.Get("ui-need_more_resource"), Localization.Get("ui-" + _targetResource.Id + "_name_1"));
		}
		
		private void InitNeededResource()
		{
			// The converter is found by resource id, and the icons by the icon keys of the
			// converter's price view.
			_targetConverter = _stateManager.Player.Converters[_targetResource.Id];
			
			// This is the converter's price for the shortfall, the number GetAmount returns.
			_params["neededResourceAmount"] = _targetConverter.Price.Calculator.Number(_targetAmount);
			
			var price = _targetConverter.Price.Price;
			
			var priceView = (SetAmountPriceView) FactoryManager.Instance.Build<StateManager, SetAmountPrice>(typeof(SetAmountPriceView), price.Type, _stateManager, price);
			
			var icoSmall = _stateManager.Views.ContentsView[priceView.IconSmall];
			var icoMedium = _stateManager.Views.ContentsView[priceView.IconMedium];
			var icoLarge = _stateManager.Views.ContentsView[priceView.IconLarge];
			
			_params["neededResourceContentView_Small"] = icoSmall;
			_params["neededResourceContentView_Medium"] = icoMedium;
			_params["neededResourceContentView_Large"] = icoLarge;
			
			// Red tells the view the converter's price for the shortfall cannot yet be paid.
			if (!_targetConverter.Price.Check(_targetAmount)) {
				_params["neededResourceColor"] = Color.red;
			}else {
				_params["neededResourceColor"] = Color.white;
			}
		}
		
		public Dictionary<string, object> GetParams()
		{
			return _params;
		}
		
		public int GetAmount()
		{
			// Unboxing requires the stored value to be exactly an int.
			return (int)_params["neededResourceAmount"];
		}

		public string GetDescription()
		{
			return (string)_params["description"];
		}
		
		/// <summary>
		/// Each unaffordable confirm opens a new shop window and subscribes
		/// OnDestroyedCrystalWindow to it.
		/// </summary>
		public void OnConfirm()
		{
			if (_targetConverter.Price.Check(_targetAmount)) {
				// Make performs the conversion, and success is reported only after it.
				_targetConverter.Make(_targetAmount);
				GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("battle_for_crystals", "convert_to_resources", true);

                if (OnConfirmedAction != null) {
                    OnConfirmedAction(true);
                }
			}
			else {
				// The shop dialog name depends on whether the screen is mobile, and crystals are
				// passed as its resource view.
				var buyCrystalsWindow = _stateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile", new Dictionary<string, object>()
				{
                    {"resourceView", "crystals"}
				});
				buyCrystalsWindow.OnDestroyedDialog += OnDestroyedCrystalWindow;
			}
		}
		
		public void Destroy()
		{
            // A shop window closing after this still runs its handler, but the null checks stop
            // any callback.
            OnConfirmedAction = null;
            OnColorChangedAction = null;
		}
		
		private void OnDestroyedCrystalWindow()
		{
			GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("battle_for_crystals", "battle", false);

            // The shop may have added resources too, so the shortfall is recomputed; if stock now
            // covers the requirement, the dialog reports it as confirmed without converting.
            if (_requiredАmount > _targetResource.Amount) {
                // Init recomputes the shortfall, texts, cost and icons from current stock before
                // the colour is set again.
                Init();

                _params["neededResourceColor"] = _targetConverter.Price.Check(_targetAmount)
                                ? Color.white
                                : Color.red;

                if (OnColorChangedAction != null) {
                    OnColorChangedAction();
                }

                // false reports that nothing was converted.
                if (OnConfirmedAction != null) {
                    OnConfirmedAction(false);
                }
            }
            else
            {
                if (OnConfirmedAction != null) {
                    OnConfirmedAction(true);
                }
            }
		}
	}
}
