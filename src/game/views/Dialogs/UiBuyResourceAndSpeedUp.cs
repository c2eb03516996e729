/*
 * Dialog model that finishes a building's pending upgrade at once and buys the resources it lacks,
 * both paid through crystal prices. The constructor resolves the next level, the resource
 * shortfall and its converter, then fills the parameter dictionary with icons, colour, combined
 * cost, title and a two-part description. Confirming runs the speed-up and the conversion together
 * if both are affordable; otherwise it opens one crystal shop window at a time. It also reports
 * success when the building fires upgrade_completed.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using Assets.framework.models.buildings;
using assets.framework.models.buildings.levels;
using Assets.framework.models.converters;
using assets.framework.models.prices;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.time;
using Assets.game;
using Assets.game.modelsView.buildings;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Builder;
using Assets.game.views.Prices;
using Assets.game.views.Prices.SetAmount;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiBuyResourceAndSpeedUp : IDialogModel, IDynamicResourceDialogModel
    {
        private Dictionary<string, object> _params;
        private Building _building;
        /// <summary>
        /// True while a shop window opened by this model is showing, which blocks opening another.
        /// </summary>
        private bool _isTransactionViewOpen;
        private Level _nextLevel;
        private bool _buildFinished;
        private StateManager _stateManager;
        /// <summary>
        /// Crystal cost of skipping the remaining build time, refreshed by each GetAmount call.
        /// </summary>
        private int _neededResourceForSpeedUp;

        #region Resource Purchase

        private LimitedResourcePrice _price;
        private int _targetAmount;
        private Converter _targetConverter;
        private LimitedResource _targetResource;
        /// <summary>
        /// The converter's cost for the resource shortfall, fixed at construction.
        /// </summary>
        private int _priceForBuyResource;

        #endregion

        public UiBuyResourceAndSpeedUp(StateManager stateManager,
            UiBuilderView builderView,
            Building buildingConstruction,
            BuildingTemplate buildingTemplate,
            BuildingTemplate buildingConstructionTemplate,
            LimitedResourcePrice price
            )
        {
            _stateManager = stateManager;
            _price = price;

            _building = buildingConstruction;

            // Looked up only for the display name used in the description.
            var buildingConstructionView = stateManager.Views.BuilderMapsView["0"].BuildingsView[buildingConstructionTemplate.Id];

            _params = new Dictionary<string, object>();

            // The next level supplies the build time and the speed-up price that GetAmount reads.
            _nextLevel = _building.Levels[_building.NextLevelId()];

            InitTargetResource();
            InitNeededResource();

            // Remaining time: a 600 second build started 200 seconds ago leaves 400, and the
            // speed-up price is checked against that.
            var needTime = (int)(_building.Levels[_building.NextLevelId()].BuildTime - (TimeValue.GetUnixTimeDouble(0) - _building.Ts));

            Color color = Color.white;

            // Red if either the speed-up or the conversion cannot be paid.
            if (!_building.Levels[_building.NextLevelId()].PriceBuilder.Check(needTime) ||
                !_targetConverter.Price.Check(_targetAmount)) {
                color = Color.red;
            }

            _params["neededResourceColor"] = color;

            // Stored once here, while GetAmount recomputes from the current time on every call.
            _params["neededResourceAmount"] = GetAmount();
            _params["title"] = Localization.Get("ui-finish_now");

            // Joins the unfinished-building phrase and the missing-resource phrase with a
            // localized "and", lowercasing the second part.
            _params["description"] = string.Format(Localization.Get("ui-unfinished_buildings"), Localization.Get(buildingConstructionView.Name)) + " " + Localization.Get("ui-and") + " " + string.Format(Localization.Get("ui-buy_missing-resources"), _targetAmount, Localization.Get("ui-" + _targetResource.Id + "_name_1")).ToLower();
            
            // Attached under this model's name, and Destroy detaches the same handler.
            _building.Event.Attach(_building.BuildingEvent.upgrade_completed, OnBuildingUpgradeCompleted, "UiBuyResourceAndSpeedUp");
        }

        public Action<bool> OnConfirmedAction { get; set; }

        public Action OnColorChangedAction { get; set; }

        private void OnBuildingUpgradeCompleted(CoreParams cp, IModelParams param)
        {
            if (OnConfirmedAction != null) {
                OnConfirmedAction(true);
            }
        }

        #region Prise
        private void InitTargetResource()
        {
            var priceUI = (PriceView)FactoryManager.Instance.Build<StateManager,LimitedResourcePrice>(typeof(PriceView), _price.Type, _stateManager, _price);

            _targetResource = _price.Path.PathResult.GetResult<LimitedResource>();
            // Shortfall is the price view amount minus current stock: 100 asked with 70 held gives
            // 30.
            _targetAmount = priceUI.Amount - _targetResource.Amount;
        }

        private void InitNeededResource()
        {
            _targetConverter = _stateManager.Player.Converters[_targetResource.Id];

            // This cost goes into a field rather than the dictionary, and GetAmount adds it to the
            // speed-up cost.
            _priceForBuyResource = _targetConverter.Price.Calculator.Number(_targetAmount);

            var price = _targetConverter.Price.Price;

            var priceView = (SetAmountPriceView)FactoryManager.Instance.Build<StateManager, SetAmountPrice>(typeof(SetAmountPriceView), price.Type, _stateManager, price);

            _params["neededResourceContentView_Small"] = _stateManager.Views.ContentsView[priceView.IconSmall];
            _params["neededResourceContentView_Medium"] = _stateManager.Views.ContentsView[priceView.IconMedium];
            _params["neededResourceContentView_Large"] = _stateManager.Views.ContentsView[priceView.IconLarge];
        }
        #endregion

        public Dictionary<string, object> GetParams()
        {
            return _params;
        }

        /// <summary>
        /// Returns the live speed-up cost plus the fixed resource cost, so 12 and 8 give 20. It
        /// also updates the stored speed-up cost.
        /// </summary>
        public int GetAmount()
        {
            var level = _nextLevel.BuildTime;
            var needTime = (int)(level - (TimeValue.GetUnixTimeDouble(0) - _building.Ts));
            _neededResourceForSpeedUp = _nextLevel.PriceBuilder.Calculator.Number(needTime);

            return _neededResourceForSpeedUp + _priceForBuyResource;
        }

        public string GetDescription()
        {
            return (string)_params["description"];
        }

        public void OnConfirm()
        {
            var needTime = (int)(_building.Levels[_building.NextLevelId()].BuildTime - (TimeValue.GetUnixTimeDouble(0) - _building.Ts));

            // Both checks must pass with the remaining time recomputed now; otherwise neither the
            // speed-up nor the conversion runs.
            if (_building.Levels[_building.NextLevelId()].PriceBuilder.Check(needTime) && _targetConverter.Price.Check(_targetAmount))
            {
                // The speed-up runs before the conversion, and each is followed by its own
                // analytics event.
                _building.SpeedUp();
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("buy_resource_and_speedup", "speed_up", true);

                _targetConverter.Make(_targetAmount);
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("buy_resource_and_speedup", "convert_to_resources", true);

                if (OnConfirmedAction != null) {
                    OnConfirmedAction(true);
                }
            }
            else if (!_isTransactionViewOpen)
            {
                var buyCrystalsWindow =
                    _stateManager.Display.ShowDialog(
                        !ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile",
                        new Dictionary<string, object>() {{"resourceView", "crystals"}});
                buyCrystalsWindow.OnDestroyedDialog += OnDestroyedCrystalWindow;

                _isTransactionViewOpen = true;
            }
        }

        private void OnDestroyedCrystalWindow()
        {
            GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("buy_for_crystals", "to_resources_and_speed_up", false);

            _isTransactionViewOpen = false;

            // Only the conversion check sets the colour here; the speed-up price is checked again
            // on the next confirm.
            _params["neededResourceColor"] = _targetConverter.Price.Check(_targetAmount)
                                ? Color.white
                                : Color.red;

            if (OnColorChangedAction != null) {
                OnColorChangedAction();
            }

            if (OnConfirmedAction != null) {
                // false reports that nothing was bought or sped up on this path.
                OnConfirmedAction(false);
            }
        }

        public void Destroy()
        {
            // After detaching, an upgrade completion no longer reaches OnBuildingUpgradeCompleted.
            _building.Event.Detach(_building.BuildingEvent.upgrade_completed, OnBuildingUpgradeCompleted);

            OnConfirmedAction = null;
            OnColorChangedAction = null;
        }
    }
}
