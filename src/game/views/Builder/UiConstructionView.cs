/*
 * Shows a building's construction countdown and progress, and drives the instant-finish button on
 * the building HUD. Init caches the next level and prices that button. Every frame, Update
 * recomputes the remaining seconds as the next level's BuildTime minus the time elapsed since
 * _building.Ts. It then refreshes the label, the progress bar and, while the button is visible,
 * the price. Once the building is no longer under construction, the view destroys itself. Clicking
 * this view opens the HUD, and clicking the instant button either speeds up the build, asks for
 * confirmation, or opens the crystal purchase dialog.
 */
using System;
using System.Collections.Generic;
using assets.framework.models.time;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Buttons;
using Assets.game.views.Builder.Buildings;
using Assets.framework.models.buildings;
using Assets.game.views.Dialogs;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Builder
{
    public class UiConstructionView : MonoBehaviour
    {
        public GameObject     Root;
        public GameObject     SpeedUpButtonPlacer;
        public UISpriteProgress ProgressBar;
        public UILabel        TimeLabel;
        public Vector3 Offset;

        private StateManager _stateManager;
        private UiBuildingView _uiBuildingView;
        private Building _building;
        private UiButtonControllerScaleModRotated _instantUpgradeButton;
        /// <summary>
        /// Level taken from NextLevelId at Init; all later time and price calculations use it.
        /// </summary>
        private assets.framework.models.buildings.levels.Level _nextLevel;

        public void Init(StateManager stateManager, Building building, UiBuildingView uiBuildingView, bool isWaitAnimation = false)
        {
            _building = building;
            _stateManager = stateManager;
            _uiBuildingView = uiBuildingView;
            _nextLevel = _building.Levels[_building.NextLevelId()];

            transform.localPosition = Offset;

            _instantUpgradeButton = _uiBuildingView.UiBuildingButtonsHudView.InstantUpgradeButton as UiButtonControllerScaleModRotated;

            // Example: BuildTime 600 with Ts 100 seconds ago gives 500; the int cast truncates any
            // fraction.
            int timeToFinish = (int) (_nextLevel.BuildTime - (TimeValue.GetUnixTimeDouble(0) - _building.Ts));
            CalculateFinishUpgradePriceView(timeToFinish);

            // Assignment replaces any click handler that was already on the shared HUD button.
            UIEventListener.Get(_instantUpgradeButton.gameObject).onClickCustom = SpeedupButtonClick;
            // The view starts hidden unless isWaitAnimation is true.
            gameObject.SetActive(isWaitAnimation);

            UIEventListener.Get(gameObject).onClickCustom = ShowSpeedupButton;
        }

        private void CalculateFinishUpgradePriceView(int timeToFinish)
        {
            // A price of zero or less shows the localised free text and hides the resource icon.
            var price = _nextLevel.PriceBuilder.Calculator.Number(timeToFinish);
            if (price > 0)
            {
                _instantUpgradeButton.Label.text = _nextLevel.PriceBuilder.Calculator.Number(timeToFinish).ToString();
            }
            else
            {
                _instantUpgradeButton.Label.text = Localization.Get("ui-free", string.Empty);

                if (_instantUpgradeButton.ResourceIcon != null && _instantUpgradeButton.ResourceIcon.enabled)
                {
                    _instantUpgradeButton.ResourceIcon.enabled = false;
                }
            }

            // The label turns red when PriceBuilder.Check rejects the current time, and white
            // otherwise.
            if (!_building.Levels[_building.NextLevelId()].PriceBuilder.Check(timeToFinish))
            {
                _instantUpgradeButton.Label.color = Color.red;
            }
            else
            {
                _instantUpgradeButton.Label.color = Color.white;
            }
        }

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        public void EnableView(bool enable)
        {
            Root.SetActive(enable);
        }

        public void ShowSpeedupButton(GameObject go)
        {
            // Clicks are ignored in inventory mode.
            if (_uiBuildingView.InventoryMode)
            {
                return;
            }

            _uiBuildingView.UiBuildingButtonsHudView.Show(_uiBuildingView.CurrentCellId);

            // The attention animation plays only when UnmarkBuilding returns true.
            if (_uiBuildingView.UnmarkBuilding())
            {
                _uiBuildingView.UiBuildingButtonsHudView.InstantUpgradeButton.GetComponent<Animation>().Play("BuildingMenu_Attention");
            }
        }

        private void SpeedupButtonClick(GameObject go)
        {
            int timeToFinish = (int) (_nextLevel.BuildTime - (TimeValue.GetUnixTimeDouble(0) - _building.Ts));

            // When Check passes and the price is positive, tutorial mode speeds up directly, while
            // normal play opens a confirmation and reports analytics when that dialog closes. A
            // zero price speeds up with no dialog.
            if (_building.Levels[_building.NextLevelId()].PriceBuilder.Check(timeToFinish))
            {
                int price = _nextLevel.PriceBuilder.Calculator.Number(timeToFinish);

                if (price > 0)
                {
                    if (_stateManager.TutorialDirector.IsEnabled)
                    {
                        _building.SpeedUp();
                        GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("tutorial_speed_up_building_updrade", _uiBuildingView.BuildingTemplate.Id, true);
                    }
                    else
                    {
                        IDialogModel dialogModel = new UiConfirmSpeedForCrystals(_stateManager, null, _building, _uiBuildingView.BuildingTemplate, _uiBuildingView.BuildingTemplate);
                        var dialog = _stateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> {{"dialogModel", dialogModel}}, null);
                        dialog.OnDestroyedDialog += () => GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("speed_up_building_updrade", _uiBuildingView.BuildingTemplate.Id, true);
                    }
                }
                else
                {
                    _building.SpeedUp();
                }
            }
            else
            {
                // The purchase dialog opens only when no other dialog is showing, using the mobile
                // variant on mobile screens.
                if (_stateManager.Display.CurrentDialog == null)
                {
                    var dialog = _stateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile",
                        new Dictionary<string, object> {{"resourceView", "crystals"}}, null);
                    dialog.OnDestroyedDialog += () => GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("construction_view", "to_skip_construction", false);
                }
            }
        }

        private void Update()
        {
            if (_building == null)
            {
                return;
            }

            if (_building.CheckIsUnderConstruction())
            {
                int buildTime = _nextLevel.BuildTime;
                double left = buildTime - (TimeValue.GetUnixTimeDouble(0) - _building.Ts);

                // Adding 0.5 and then rounding away from zero turns 12.2 into 13, and an exact
                // 12.0 into 13 as well.
                TimeLabel.text = GetBuildTime(Math.Round(left + 0.5, MidpointRounding.AwayFromZero));
                // Example: buildTime 600 with 150 left gives 0.75.
                ProgressBar.Progress = ProgressBar.Progress = 1.0f - (float)left / buildTime;

                UiButtonController upgradeButton = _uiBuildingView.UiBuildingButtonsHudView.InstantUpgradeButton;
                // The price is recomputed only while the HUD button is active.
                if (upgradeButton != null && upgradeButton.gameObject.activeSelf)
                {
                    int timeToFinish = (int) (buildTime - (TimeValue.GetUnixTimeDouble(0) - _building.Ts));
                    CalculateFinishUpgradePriceView(timeToFinish);
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Builds a format string where each larger unit overrides the smaller ones, so at most two
        /// units are shown. Example: 3725 seconds becomes hours 1 and minutes 2, so the seconds are
        /// dropped, and 60 seconds shows only minutes.
        /// </summary>
        private string GetBuildTime(double seconds)
        {
            var t = TimeSpan.FromSeconds(seconds);

            var answer = "{3}" + Localization.Get("s", string.Empty) + ".";

            if (t.Minutes > 0)
                answer = "{2}" + Localization.Get("m", string.Empty) + ". " + (t.Seconds == 0 ? string.Empty : "{3}" + Localization.Get("s", string.Empty) + ".");

            if (t.Hours > 0)
                answer = "{1}" + Localization.Get("h", string.Empty) + ". " + (t.Minutes == 0 ? string.Empty : "{2}" + Localization.Get("m", string.Empty) + ".");

            if (t.Days > 0)
                answer = "{0}" + Localization.Get("d", string.Empty) + ". " + (t.Hours == 0 ? string.Empty : "{1}" + Localization.Get("h", string.Empty) + ".");

            return string.Format(answer, t.Days, t.Hours, t.Minutes, t.Seconds);
        }
    }
}
