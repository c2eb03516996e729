/*
 * Shows a time resource as a countdown. TimeResource.Amount is read as a Unix end time, and every
 * frame Update recomputes the seconds left and formats them. Init runs in the same order as the
 * static view: base setup, view data lookup, tooltip keys, asynchronous icon load and progress
 * bar, then the first label update. The buy button opens the transactions dialog only when no
 * other dialog is showing.
 */
using Assets.game.stateManager;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using System;
using System.Collections.Generic;
using Assets.AssetLib;
using Assets.framework.models.resources.timeResources;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using Assets.game.views.Widgets;
using assets.framework.models.time;
using UnityEngine;

namespace Assets.game.Components.ResourcesLoad
{
    public class UiTimeResourceView : UiResourceView
    {
        #region link

        protected TimeResource TimeResource;

        #endregion

        #region private param

        private ResourceView _resourceView;

        /// <summary>
        /// Seconds left until TimeResource.Amount; the value is negative once that moment has
        /// passed.
        /// </summary>
        private int _time;

        #endregion

        #region Init

        public void Init(StateManager stateManager, TimeResource timeResource)
        {
            base.Init(stateManager);

            TimeResource = timeResource;

            _resourceView = stateManager.Views.TimeResourcesView[TimeResource.Id];
            ContentView contentView = stateManager.Views.ContentsView[_resourceView.IconMedium];

            // The title key is set without checking it, unlike the description key.
            Tooltip.SetTitleKey(_resourceView.StoreCaptionText);
            if (!String.IsNullOrEmpty(_resourceView.StoreCaptionDescription))
            {
                Tooltip.SetTextKey(_resourceView.StoreCaptionDescription);
            }
            BuyButtonPlacer.SetActive(_resourceView.Buyable);
            AssetManager.LoadAsset(contentView.Atlas, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), (obj) =>
            {
                GameObject itemsButtonAtlas = obj as GameObject;
                IconSprite.atlas = itemsButtonAtlas.GetComponent<UIAtlas>();
                IconSprite.spriteName = contentView.Sprite;
            });

            _time = TimeResource.Amount;

            InitProgressBar();
            UpdateLabel();
        }

        protected virtual void InitProgressBar()
        {
            // Unlike the static view, the bar is built from the prefab with NGUITools and without
            // a placer check, so ProgressPlacer must be assigned.
            GameObject bar = _stateManager.Display.LoadPrefab("progress_bar");
            Progress = NGUITools.AddChild(ProgressPlacer.gameObject, bar).GetComponent<ResourceProgress.Progress>();
            Progress.Init(_stateManager, ProgressForegroundType.Orange, ProgressDirection.Left, 0, 10, ProgressPlacer.width, AmountLabel);
        }

        #endregion

        #region public

        protected virtual void UpdateLabel()
        {
            // Example: an Amount of 1000 and a current time of 900 give 100 seconds left. Once the
            // current time passes Amount, the localized ui-no text is shown instead.
            _time = TimeResource.Amount - (int) TimeValue.GetUnixTime();
            AmountLabel.text = _time >= 0 ? GetShieldTime(_time) : Localization.Get("ui-no");
        }

        void Update()
        {
            UpdateLabel();
        }
        /// <summary>
        /// Shows at most the two largest units, each with a localized suffix, and each later check
        /// overrides the format chosen before it. Example: 3725 seconds is 1 hour, 2 minutes and 5
        /// seconds; the hours branch wins and the seconds are dropped, giving 1 with the h suffix
        /// and 2 with the m suffix. A zero lower unit is left out, so 7200 seconds shows only the
        /// hours part.
        /// </summary>
        private string GetShieldTime(Int64 seconds)
        {
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            string format = "{3}" + Localization.Get("s") + ".";

            if (ts.Minutes > 0)
                format = "{2}" + Localization.Get("m") + ". " + (ts.Seconds == 0 ? "" : "{3}" + Localization.Get("s") + ".");

            if (ts.Hours > 0)
                format = "{1}" + Localization.Get("h") + ". " + (ts.Minutes == 0 ? "" : "{2}" + Localization.Get("m") + ".");

            if (ts.Days > 0)
                format = "{0}" + Localization.Get("d") + ". " + (ts.Hours == 0 ? "" : "{1}" + Localization.Get("h") + ".");

            return String.Format(format, ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
        }

        #endregion

        protected override void OnBuyClicked(GameObject go)
        {

            ResourceView resView = null;

            // Clicks are ignored while a dialog is already open; otherwise the same daily bonus
            // rule as in the static view picks the resource view id.
            if (_stateManager.Display.CurrentDialog == null)
            {
                foreach (var spawnAction in _stateManager.Player.DailyBonus)
                {
                    if (spawnAction.Value.Requirement.Check() && spawnAction.Value.Price.Check())
                    {
                        resView = _stateManager.Views.StaticResourcesView["daily"];
                        break;
                    }
                }

                _stateManager.Display.ShowDialog(
                    !ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile",
                    new Dictionary<string, object>
                    {
                        {"resourceView", resView == null ? _resourceView.Id : resView.Id},
                        {"manualLaunch", true}
                    });
            }
        }

        public void OnShowTooltip()
        {

        }
    }

}
