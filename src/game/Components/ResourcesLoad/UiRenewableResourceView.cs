/*
 * Top-panel view of a renewable resource that shows its amount, a maximum text or a countdown, and
 * an optional red bar. Init loads the icon, builds the bar if asked, draws the label, and starts a
 * Timer whose ticks redraw the label so countdowns keep moving between model events. The model's
 * change event also redraws the label. For pve_energy, the infinite_lives time resource is looked
 * up, and while it has time left its countdown replaces the usual text.
 */
using System;
using assets.framework.core.events;
using assets.framework.models.resources.renewableResources;
using Assets.framework.models.resources.timeResources;
using assets.framework.models.time;
using Assets.AssetLib;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.Components.ResourcesLoad
{
    /// <summary>
    /// Класс отвечающий за отображение ресурса на верхней панели интерфейса
    /// </summary>
    public class UiRenewableResourceView : UiResourceView
    {
        /// <summary>
        /// Set in the inspector and used as the bar's maximum. It is separate from the model's
        /// Maximum, which decides when the label shows the maximum text.
        /// </summary>
        public int MaximumLifes;
        private RenewableResource _renewableResource;
        private ResourceView _resourceView;
        private Timer _timer;
        private bool _isShowProgress;
        private TimeResource _pveTimeResource;

        public void Init(StateManager stateManager, RenewableResource renewableResource, bool isShowProgress = true)
        {
            base.Init(stateManager);
            _renewableResource = renewableResource;
            _isShowProgress = isShowProgress;
            _resourceView = stateManager.Views.RenewableResourcesView[_renewableResource.Id];
            ContentView iconMediumContentView = stateManager.Views.ContentsView[_resourceView.IconMedium];
            Tooltip.SetTitleKey(_resourceView.StoreCaptionText);
            if (!string.IsNullOrEmpty(_resourceView.StoreCaptionDescription))
                Tooltip.SetTextKey(_resourceView.StoreCaptionDescription);
            BuyButtonPlacer.SetActive(_resourceView.Buyable);
            AssetManager.LoadAsset(iconMediumContentView.Atlas, iconMediumContentView.Path, iconMediumContentView.Extension, iconMediumContentView.Source, typeof(GameObject),
                                   (obj) =>
                                   {
                                       GameObject prefab = obj as GameObject;
                                       IconSprite.atlas = prefab.GetComponent<UIAtlas>();
                                       IconSprite.spriteName = iconMediumContentView.Sprite;
                                   });

            // Only this resource id gets the infinite-lives case, so _pveTimeResource stays null
            // for other resources and is read only behind the same id check.
            if (_renewableResource.Id == "pve_energy")
                _pveTimeResource = _stateManager.Player.TimeResources["infinite_lives"];

            // With progress turned off, no bar is made and UpdateLabel skips it.
            if(_isShowProgress)
                InitProgressBar();
            UpdateLabel();

            _timer = new Timer(1, OnTimerTick, false);
            _renewableResource.Event.Attach(_renewableResource.ResourceEvent.changed, OnResourceAmountChanged, "*UiRenewableResourceView -> Init");
        }

        protected virtual void InitProgressBar()
        {
            GameObject progressBarPrefab = _stateManager.Display.LoadPrefab("progress_bar", false);
            Progress = NGUITools.AddChild(ProgressPlacer.gameObject, progressBarPrefab).GetComponent<Progress>();
            Progress.Init(_stateManager, ProgressForegroundType.Red, ProgressDirection.Right, _renewableResource.Amount, MaximumLifes, ProgressPlacer.width);
        }

        private void OnTimerTick()
        {
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            // Seconds until the next recovery: last update time plus recovery time minus now, so
            // 1000 + 300 − 1200 gives 100.
            int time = (int) _renewableResource.LastUpdateTime + _renewableResource.RecoveryTime - (int) TimeValue.GetUnixTime();
            bool isSpecialTimer = false;
            if (_renewableResource.Id == "pve_energy")
            {
                // Amount is compared with the current Unix time, so it is treated as an end time,
                // and its remaining time is shown while that is positive.
                long remains = _pveTimeResource.Amount - TimeValue.GetUnixTime();
                if (remains > 0)
                {
                    AmountLabel.text = GetShieldTime(remains);
                    isSpecialTimer = true;
                }
            }

            if (!isSpecialTimer)
            {
                string text = string.Empty;
                // Empty shows the wait until the next recovery, full or more shows the localized
                // maximum text, and anything in between shows the count.
                if (_renewableResource.Amount == 0)
                    text = GetShieldTime(time);
                else if (_renewableResource.Amount >= _renewableResource.Maximum)
                    text = Localization.Get("ui-maximum");
                else
                    text = _renewableResource.Amount.ToString();
                // The label is only set when its text changes, since this runs on every timer
                // tick.
                if (AmountLabel.text != text)
                    AmountLabel.text = text;
            }

            if (_isShowProgress)
                Progress.UpdateProgress(_renewableResource.Amount);
        }
        
        private void OnResourceAmountChanged(CoreParams cp, IModelParams modelParams)
        {
            UpdateLabel();
        }

        /// <summary>
        /// Shows at most the two largest units, each later check replacing the one before. 3725 s
        /// is 1 h 2 m 5 s and prints 1 and 2 with the localized h and m markers. A lower unit of
        /// zero is dropped, so 7200 s prints only the 2 hours, with a trailing space. Under a
        /// minute, only seconds appear.
        /// </summary>
        private string GetShieldTime(long seconds)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
            string timeFormat = "{3}" + Localization.Get("s") + ".";
            if (timeSpan.Minutes > 0)
                timeFormat = "{2}" + Localization.Get("m") + ". " + (timeSpan.Seconds == 0 ? string.Empty : "{3}" + Localization.Get("s") + ".");
            if (timeSpan.Hours > 0)
                timeFormat = "{1}" + Localization.Get("h") + ". " + (timeSpan.Minutes == 0 ? string.Empty : "{2}" + Localization.Get("m") + ".");
            if (timeSpan.Days > 0)
                timeFormat = "{0}" + Localization.Get("d") + ". " + (timeSpan.Hours == 0 ? string.Empty : "{1}" + Localization.Get("h") + ".");
            return string.Format(timeFormat, timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }

        private void OnDestroy()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }

            // Nothing was attached if Init never ran.
            if(_renewableResource==null)
                return;
            _renewableResource.Event.Detach(_renewableResource.ResourceEvent.changed, OnResourceAmountChanged);
        }

        protected override void OnBuyClicked(GameObject go)
        {
            // Opens the energy dialog only when no other dialog is open.
            if (_stateManager.Display.CurrentDialog == null)
            {
                _stateManager.Display.ShowDialog("UIPveEnergyDialog");
            }
        }
    }
}
