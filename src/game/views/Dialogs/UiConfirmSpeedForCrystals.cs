/*
 * Dialog model that asks whether to finish a building's pending upgrade at once, with a price
 * based on the seconds still left. The constructor fills a parameter dictionary that the dialog
 * view reads through GetParams: title, description, icon views, amount, and a colour that is red
 * when PriceBuilder.Check fails for the remaining time. OnConfirm either speeds the building up or
 * opens the transactions window. When that window closes, the colour is recomputed and
 * OnColorChangedAction fires, then OnConfirmedAction(false). The building's upgrade_completed
 * event reports true, and Destroy detaches that handler and clears both callbacks.
 */
using System;
using System.Collections.Generic;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using UnityEngine;
using Assets.framework.models.buildings;
using assets.framework.models.buildings.levels;
using assets.framework.core.events;
using assets.framework.core.factories;
using Assets.game.modelsView.buildings;
using Assets.game.views.Builder;
using assets.framework.models.prices;
using Assets.game.views.Prices;
using Assets.game.views.Prices.SetAmount;
using assets.framework.models.time;

namespace Assets.game.views.Dialogs
{
	public class UiConfirmSpeedForCrystals : IDialogModel, IDynamicResourceDialogModel
	{
        /// <summary>
        /// Keys read by the dialog view; the colour entry is rewritten after the transactions
        /// window closes.
        /// </summary>
        private Dictionary<string, object> _params;
        private Building _building;
        /// <summary>
        /// Stops a second transactions window from opening while one is showing;
        /// OnDestroyedCrystalWindow resets it.
        /// </summary>
        private bool _isTransactionViewOpen;
        /// <summary>
        /// Level captured at construction; OnConfirm compares it with the building's current next
        /// level before doing anything.
        /// </summary>
        private Level _nextLevel;
        private bool buildFinished = false;
        private StateManager _stateManager;
        /// <summary>
        /// Last amount computed by GetAmount; GetDescription formats this value, so it must be set
        /// before the description is meant to show it.
        /// </summary>
        private int _currentNeededResource;
        private Color _neededResourceColor;
        private BuildingView _buildingView;

        public UiConfirmSpeedForCrystals(StateManager stateManager, UiBuilderView builderView, Building buildingConstruction, BuildingTemplate buildingTemplate, BuildingTemplate buildingConstructionTemplate)
        {
            _stateManager = stateManager;
            _building = buildingConstruction;
            // The building view is looked up on map "0" by the construction template id, and its
            // Name is used in the description.
            _buildingView = stateManager.Views.BuilderMapsView["0"].BuildingsView[buildingConstructionTemplate.Id];
            _params = new Dictionary<string, object>();
            _nextLevel = _building.Levels[_building.NextLevelId()];

            _params["title"] = Localization.Get("ui-finish_now");
            _params["description"] = GetDescription();

            SetAmountPriceView SetAmountPricingView = (SetAmountPriceView)FactoryManager.Instance.Build<StateManager, SetAmountPrice>(typeof(SetAmountPriceView), _nextLevel.PriceBuilder.Price.Type, _stateManager, _nextLevel.PriceBuilder.Price);
            _params["neededResourceContentView_Small"] = _stateManager.Views.ContentsView[SetAmountPricingView.IconSmall];
            _params["neededResourceContentView_Medium"] = _stateManager.Views.ContentsView[SetAmountPricingView.IconMedium];
            _params["neededResourceContentView_Large"] = _stateManager.Views.ContentsView[SetAmountPricingView.IconLarge];

            // Remaining seconds are build time minus the time elapsed since _building.Ts. For
            // example, BuildTime 3600 with Ts 1000 seconds ago gives 2600, truncated to int for
            // Check.
            var buildTimeArith = _building.Levels[_building.NextLevelId()].BuildTime - (TimeValue.GetUnixTimeDouble() - _building.Ts);
            if (!_building.Levels[_building.NextLevelId()].PriceBuilder.Check((int) buildTimeArith))
            {
                _neededResourceColor = Color.red;
            }
            else
            {
                _neededResourceColor = Color.white;
            }

            _params["neededResourceColor"] = _neededResourceColor;
            // The description is built again after this call, so it shows the computed
            // _currentNeededResource.
            _params["neededResourceAmount"] = GetAmount();
            _params["description"] = GetDescription();

            // This subscription stays active until Destroy detaches it.
            _building.Event.Attach(_building.BuildingEvent.upgrade_completed, OnBuildingUpgradeCompleted, "UiConfirmSpeedForCrystals");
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

        /// <summary>
        /// When the upgrade completes, the flow is reported as confirmed even if the player never
        /// pressed confirm here.
        /// </summary>
        private void OnBuildingUpgradeCompleted (CoreParams cp, IModelParams param)
        {
            if (OnConfirmedAction != null)
            {
                OnConfirmedAction(true);
            }
        }

		public Dictionary<string, object> GetParams()
		{
			return _params;
		}

		public int GetAmount()
		{
            int buildTime = _nextLevel.BuildTime;
            // Uses the same remaining time as the constructor; in the example, 2600 goes to
            // Calculator.Number. Once the build time has passed, the value drops below zero and is
            // passed on unchanged.
            int arithTime = (int) (buildTime - (TimeValue.GetUnixTimeDouble() - _building.Ts));

            if (!buildFinished)
                _currentNeededResource = _nextLevel.PriceBuilder.Calculator.Number(arithTime);

			return _currentNeededResource;
		}

        public string GetDescription()
        {
            return string.Format(Localization.Get("ui-unfinished_buildings"), Localization.Get(_buildingView.Name), _currentNeededResource,
                Localization.Get("ui-crystals_name"))+"?";
        }

		public void OnConfirm()
		{
            string nextLevelId = _building.NextLevelId();

            // If the building's next level changed since the dialog opened, nothing is charged or
            // shown.
            if (nextLevelId != _nextLevel.Id)
                return;

            string id = nextLevelId != null ? nextLevelId : _building.Level.Id;
			Level nextLvl = _building.Levels[id];

			var buildTimeArith = nextLvl.BuildTime - (TimeValue.GetUnixTimeDouble() - _building.Ts);

            // Affordability is checked with the remaining time at the moment of confirming, not
            // with the amount shown earlier.
            if (_building.Levels[_building.NextLevelId()].PriceBuilder.Check((int) buildTimeArith))
			{
				_building.SpeedUp();
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("speed_for_crystals", "speed_up", true);
			}
            else if (!_isTransactionViewOpen)
			{
                // The platform picks the mobile or desktop transactions dialog, which opens on its
                // crystals view.
                var dialog = _stateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile",
                new Dictionary<string, object>{{"resourceView", "crystals"}}, null);
                dialog.OnDestroyedDialog += OnDestroyedCrystalWindow;
				_isTransactionViewOpen = true;
			}
		}

        private void OnDestroyedCrystalWindow()
        {
            // Closing the window is reported to analytics, the colour is refreshed for the new
            // balance, and the dialog is resolved with false.
            GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("speed_for_crystals", "to_speed_up_confirm", false);
            _isTransactionViewOpen = false;

            var buildTimeArith = _building.Levels[_building.NextLevelId()].BuildTime - (TimeValue.GetUnixTimeDouble() - _building.Ts);

            _params["neededResourceColor"] = _building.Levels[_building.NextLevelId()].PriceBuilder.Check((int) buildTimeArith)
                ? Color.white : Color.red;
            if (OnColorChangedAction != null)
            {
                OnColorChangedAction();
            }
            if (OnConfirmedAction != null) 
                OnConfirmedAction(false);
        }

		public void Destroy()
        {
            _building.Event.Detach(_building.BuildingEvent.upgrade_completed, OnBuildingUpgradeCompleted);
			OnConfirmedAction = null;
			OnColorChangedAction = null;
		}
	}
}
