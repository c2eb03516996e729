/*
 * PvP form of the limited-resource view: it rolls its amount toward changes in steps and never
 * lets the shown value go above the boosted maximum. Changes reach the pending _points from the
 * model's change event and from the public UpdateLabel(int). Update moves them into Amount and
 * redraws the label and the bar. It does not subscribe to boost changes, so Maximum is only set in
 * Init.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.resources;
using Assets.AssetLib;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.Components.ResourcesLoad
{
    /// <summary>
    /// Специальный класс для отрисовки ресурсов в пвп версии
    /// </summary>
    public class UiPvPLimitedResourcesView : UiResourceView
    {
        protected LimitedResource LimitedResource;
        protected int Amount;
        protected int Maximum;
        public UILabel MaxLabel;
        private ResourceView _resourceView;
        private float _time;
        private int _points;
        private float _startProgressSize;

        public void Init(StateManager stateManager, LimitedResource limitedResource)
        {
            base.Init(stateManager);
            LimitedResource = limitedResource;
            _resourceView = stateManager.Views.LimitedResourcesView[limitedResource.Id];
            Tooltip.SetTitleKey(_resourceView.StoreCaptionText);
            if (!string.IsNullOrEmpty(_resourceView.StoreCaptionDescription))
                Tooltip.SetTextKey(_resourceView.StoreCaptionDescription);
            BuyButtonPlacer.SetActive(_resourceView.Buyable);
            ContentView iconMediumContentView = stateManager.Views.ContentsView[_resourceView.IconMedium];
            AssetManager.LoadAsset(iconMediumContentView.Atlas, iconMediumContentView.Path, iconMediumContentView.Extension, iconMediumContentView.Source, typeof(GameObject),
                                   (obj) =>
                                   {
                                       GameObject prefab = obj as GameObject;
                                       IconSprite.atlas = prefab.GetComponent<UIAtlas>();
                                       IconSprite.spriteName = iconMediumContentView.Sprite;
                                   });
            Amount = LimitedResource.Amount;
            Maximum = LimitedResource.Maximum + LimitedResource.Boost;
            MaxLabel.text = " " + GameHelper.GetDigitString(Maximum);
            // Subscribing before the bar exists causes no trouble, because the handler only
            // touches _points.
            LimitedResource.Event.Attach(LimitedResource.LimitedResourceEvent.changed, OnResourceChanged, "*UiPvPLimitedResourcesView -> Init");
            InitProgressBar();
            UpdateLabel();
        }

        private void OnResourceChanged(CoreParams cp, IModelParams modelParams)
        {
            ResourcesParams p = (ResourcesParams)modelParams;
            int updateAmount = p.Amount - p.OldAmount;
            // While the tutorial is running, gains are dropped and only losses are queued.
            if ((_stateManager.TutorialDirector.IsEnabled && updateAmount > 0))
                return;
            _points += updateAmount;
            // The pending change is capped at Maximum from above only. With Maximum 100 and 80
            // pending, a gain of 50 leaves 100 pending, and losses have no bound.
            _points = _points <= Maximum ? _points : Maximum;
        }

        protected virtual void InitProgressBar()
        {
            ProgressForegroundType type = LimitedResource.Id == "gold" ? ProgressForegroundType.Yellow : ProgressForegroundType.Blue;
            GameObject progressBarPrefab = _stateManager.Display.LoadPrefab("progress_bar", false);
            Progress = NGUITools.AddChild(ProgressPlacer.gameObject, progressBarPrefab).GetComponent<Progress>();
            Progress.Init(_stateManager, type, ProgressDirection.Left, Amount, Maximum, ProgressPlacer.width, AmountLabel);
        }

        protected virtual void UpdateLabel()
        {
            // The bar was given this same label in InitProgressBar, so UpdateProgress may write it
            // again in its own format after this plain number.
            AmountLabel.text = Amount.ToString();
            Progress.UpdateProgress(Amount);
        }

        /// <summary>
        /// Adds an outside change to the pending amount, with the same cap as OnResourceChanged but
        /// without the tutorial check. The redraw happens later, in Update.
        /// </summary>
        public void UpdateLabel(int amount)
        {
            _points += amount;
            _points = _points <= Maximum ? _points : Maximum;
        }

        void Update()
        {
            _time += Time.deltaTime;
            // Steps a tenth at a time like UiLimitedResourceView, with a cap that keeps Amount at
            // or below Maximum after each step.
            if (_points != 0 && _time >= 0.01f)
            {
                _time = 0;
                int update = _points / 10;
                update = update != 0 ? update : _points % 10;
                _points -= update;
                Amount += update;
                Amount = Amount <= Maximum ? Amount : Maximum;
                UpdateLabel();
            }
        }

        private void OnEnable()
        {
            // When the entry is shown again, a parent UIGrid lays out its children again so its
            // layout takes this entry back in.
            if (transform.parent != null)
            {
                UIGrid grid = transform.parent.gameObject.GetComponent<UIGrid>();
                if (grid != null)
                    grid.Reposition();
            }
        }

        protected override void OnBuyClicked(GameObject go)
        {
            if (_stateManager.Display.CurrentDialog == null)
            {
                string dialogId = ScreenInfo.IsMobile ? "UITransactionsView_Mobile" : "UITransactionsView";
                // Also sends manualLaunch set to true, which the limited-resource view does not
                // send.
                _stateManager.Display.ShowDialog(dialogId, new Dictionary<string, object>
                {
                    {"resourceView", _resourceView.Id},
                    {"manualLaunch", true}
                }
                );
            }
        }

        void OnDestroy()
        {
            LimitedResource.Event.Detach(LimitedResource.LimitedResourceEvent.changed, OnResourceChanged);
        }
    }
}
