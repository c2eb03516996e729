/*
 * Dialog model for buying the missing part of any price whose path resolves to a limited resource,
 * paying with crystals through that resource's converter. The constructor derives the shortfall
 * from the price view's amount and stores texts, converter cost, icons and an affordability colour
 * for the view. Confirming either converts and reports success, or opens the crystal shop. Closing
 * the shop reports success if the original price is now met; otherwise it refreshes the colour and
 * reports failure.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.models.prices;
using assets.framework.models.resources.limitedResources;
using Assets.game;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Prices;
using Assets.game.views.Prices.SetAmount;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UiBuyForCrystalsDialog : IDialogModel, IDynamicResourceDialogModel
	{
		private Dictionary<string, object> _params;
		private int _targetAmount;
		private Assets.framework.models.converters.Converter _targetConverter;
		private LimitedResource _targetResource;
		private StateManager _stateManager;
		private IPrice _price;

        public Action<bool> OnConfirmedAction { get; set; }

        public Action OnColorChangedAction { get; set; }

		/// <summary>
		/// Init reads both the price and the dictionary, so they are set first.
		/// </summary>
		public UiBuyForCrystalsDialog(StateManager stateManager, IPrice price)
		{
            _stateManager = stateManager;
            _price = price;
			_params = new Dictionary<string, object>();

            Init();
		}

		protected void Init()
		{
			InitTargetResource();
			InitNeededResource();
		}
		
		private void InitTargetResource()
		{
			// The factory-built PriceView supplies the total amount the price asks for.
			var priceUI = (PriceView) FactoryManager.Instance.Build<StateManager,IPrice>(typeof(PriceView), _price.Type, _stateManager, _price);
			
			_targetResource = _price.Path.PathResult.GetResult<LimitedResource>();
			// Shortfall: a price view amount of 100 with 70 held gives 30 to convert.
			_targetAmount = priceUI.Amount - _targetResource.Amount;
			
			_params["description"] = string.Format(Localization.Get("ui-buy_missing-resources"), _targetAmount, Localization.Get("ui-" + _targetResource.Id + "_name_1"));
			_params["title"] = string.Format(Localization.Get("ui-need_more_resource"), Localization.Get("ui-" + _targetResource.Id + "_name_1"));
		}
		
		private void InitNeededResource()
		{
			// The converter is keyed by the target resource id found above, so InitTargetResource
			// must run first.
			_targetConverter = _stateManager.Player.Converters[_targetResource.Id];
			
			_params["neededResourceAmount"] = _targetConverter.Price.Calculator.Number(_targetAmount);
			
			var price = _targetConverter.Price.Price;
			
			var priceView = (SetAmountPriceView) FactoryManager.Instance.Build<StateManager, SetAmountPrice>(typeof(SetAmountPriceView), price.Type, _stateManager, price);
			
			var icoSmall = _stateManager.Views.ContentsView[priceView.IconSmall];
			var icoMedium = _stateManager.Views.ContentsView[priceView.IconMedium];
			var icoLarge = _stateManager.Views.ContentsView[priceView.IconLarge];
			
			_params["neededResourceContentView_Small"] = icoSmall;
			_params["neededResourceContentView_Medium"] = icoMedium;
			_params["neededResourceContentView_Large"] = icoLarge;
			
			// Red marks that the converter's price for the shortfall cannot yet be paid.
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
			return (int)_params["neededResourceAmount"];
		}

		public string GetDescription()
		{
			return (string)_params["description"];
		}
		
		public void OnConfirm()
		{
			// Checks the converter's price for the shortfall, not the original price itself.
			if (_targetConverter.Price.Check(_targetAmount)) {
				_targetConverter.Make(_targetAmount);
				GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("buy_for_crystals", "convert_to_resources", true);

                if (OnConfirmedAction != null) {
                    OnConfirmedAction(true);
                }
			}
			else {
				// Every failed confirm opens another shop window and attaches the close handler to
				// it.
				var buyCrystalsWindow = _stateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile", new Dictionary<string, object>()
				{
                    {"resourceView", "crystals"}
				});
				buyCrystalsWindow.OnDestroyedDialog += OnDestroyedCrystalWindow;
			}
            
        }
		
		public void Destroy()
		{
            // Clearing the callbacks leaves any later shop closure with nothing to notify.
            OnConfirmedAction = null;
            OnColorChangedAction = null;
        }
		
		private void OnDestroyedCrystalWindow()
		{
			GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("buy_for_crystals", "to_resources", false);

            // Checks the original price, so stock gained in the shop counts without any
            // conversion.
            var check = _price.Check();

            if (check)
            {
                if (OnConfirmedAction != null) {
                    OnConfirmedAction(true);
                }
            }
            else
            {
                // The shortfall is not recomputed here, so the colour tests the converter price
                // for the amount worked out at construction.
                _params["neededResourceColor"] = _targetConverter.Price.Check(_targetAmount)
                                ? Color.white
                                : Color.red;

                if (OnColorChangedAction != null) {
                    OnColorChangedAction();
                }

                // false reports that the purchase did not complete.
                if (OnConfirmedAction != null) {
                    OnConfirmedAction(false);
                }
            }
            
		}
	}
}
