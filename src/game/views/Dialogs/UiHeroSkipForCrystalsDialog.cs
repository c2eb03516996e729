/*
 * Dialog model that asks the player to confirm finishing a hero cooldown early by paying a price
 * computed from the time to skip. The constructor fills a parameter dictionary that the view reads
 * through GetParams. It holds the title, the description, the amount, the three icon sizes, and a
 * red or white color showing whether the price can be paid. OnConfirm either reports true through
 * OnConfirmedAction, or opens the crystals transactions screen. When that screen closes, it
 * rechecks the price, refreshes the color, fires OnColorChangedAction and reports false.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.factories;
using Assets.framework.models.amountBuilders;
using assets.framework.models.prices;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Prices.SetAmount;

namespace Assets.game.views.Dialogs
{
	public class UiHeroSkipForCrystalsDialog : IDialogModel, IDynamicResourceDialogModel
	{
		/// <summary>
		/// Keys the dialog view reads; all are set in the constructor, and later only
		/// "neededResourceColor" is rewritten, by the transactions-screen close handler.
		/// </summary>
		private readonly Dictionary<string, object> _params;
		private readonly StateManager _stateManager;
		private readonly PriceBuilder _priceBuilder;
		/// <summary>
		/// Passed to the price builder at every check and by GetAmount, so SetTimeSkip affects
		/// later checks and amounts.
		/// </summary>
		private int _timeSkip;
		
		public Action<bool> OnConfirmedAction { get; set; }
		public Action OnColorChangedAction { get; set; }

		public UiHeroSkipForCrystalsDialog(StateManager stateManager, PriceBuilder priceBuilder, int timeSkip, string description)
		{
			_stateManager = stateManager;
			_priceBuilder = priceBuilder;
			_timeSkip = timeSkip;
			
			_params = new Dictionary<string, object>();

			_params["title"] = Localization.Get("ui-finish_now");
			_params["description"] = description + "?";

			SetAmountPrice price = priceBuilder.Price;
			// The price view is built only to resolve this price type's small, medium and large
			// icon keys, which are then looked up in ContentsView.
			var priceView = (StaticResourceSetAmountPriceView) FactoryManager.Instance.Build<StateManager, SetAmountPrice>(typeof (StaticResourceSetAmountPriceView), price.Type, _stateManager, price);
			_params["neededResourceAmount"] = GetAmount();
			_params["neededResourceContentView_Small"] = stateManager.Views.ContentsView[priceView.IconSmall];
			_params["neededResourceContentView_Medium"] = stateManager.Views.ContentsView[priceView.IconMedium];
			_params["neededResourceContentView_Large"] = stateManager.Views.ContentsView[priceView.IconLarge];
			
			// Red marks that the price for the stored time skip cannot be paid now; white that it
			// can.
			if (!_priceBuilder.Check(_timeSkip))
			{
				_params["neededResourceColor"] = UnityEngine.Color.red;
			}
			else
			{
				_params["neededResourceColor"] = UnityEngine.Color.white;
			}
		}

		public Dictionary<string, object> GetParams()
		{
			return _params;
		}

		public void SetTimeSkip(int timeSkip)
		{
			_timeSkip = timeSkip;
		}

		public int GetAmount()
		{
			return _priceBuilder.Calculator.Number(_timeSkip);
		}

		public string GetDescription()
		{
			return (string) _params["description"];
		}

		public void OnConfirm()
		{
			// When affordable, the dialog only reports true; it spends nothing itself.
			if (_priceBuilder.Check(_timeSkip))
			{
				if (OnConfirmedAction != null)
					OnConfirmedAction(true);
			}
			else
			{
				// Not affordable: open the crystals purchase screen, choosing the mobile or
				// desktop layout by ScreenInfo.IsMobile.
				var uiDialogController = _stateManager.Display.ShowDialog((ScreenInfo.IsMobile ? "UITransactionsView_Mobile" : "UITransactionsView"), new Dictionary<string, object> { { "resourceView", "crystals" } });
				// The balance may have changed once the purchase screen closes, so the color is
				// recomputed and the view told to redraw; the outcome is still reported as false.
				uiDialogController.OnDestroyedDialog += () =>
				{
					GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("hero_cooldown_skip", "to_skip_hero_cooldown", false);
					if (!_priceBuilder.Check(_timeSkip))
					{
						_params["neededResourceColor"] = UnityEngine.Color.red;
					}
					else
					{
						_params["neededResourceColor"] = UnityEngine.Color.white;
					}

					if (OnColorChangedAction != null)
						OnColorChangedAction();
					
					if (OnConfirmedAction != null)
						OnConfirmedAction(false);
					
				};
			}
		}

		/// <summary>
		/// Clears both callbacks so no later event reaches the owner.
		/// </summary>
		public void Destroy()
		{
			OnConfirmedAction = null;
			OnColorChangedAction = null;
		}
	}
}
