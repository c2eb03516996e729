/*
 * Top-panel view of a limited resource, with its icon, tooltip, current amount, maximum and a fill
 * bar. Init reads the amount and the maximum plus boost from the model, builds the bar and
 * subscribes to the change and boost events. Amount changes are not shown at once:
 * OnResourceChanged adds them to _points, and Update moves them into Amount in steps, so the
 * number and the bar roll toward the new value. Boost changes redraw the maximum right away.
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
    /// Класс отвечающий за отображение ресурса на верхней панели интерфейса
    /// </summary>
    public class UiLimitedResourceView: UiResourceView
    {
        protected LimitedResource LimitedResource;
        protected int Amount;
        protected int Maximum;
        public UILabel MaxLabel;
        protected ResourceView _resourceView;
        private float _time;
        /// <summary>
        /// Change that has not been shown yet, positive for gains and negative for losses.
        /// Subclasses may change it directly.
        /// </summary>
        protected int _points;

        public virtual void Init(StateManager stateManager, LimitedResource limitedResource)
        {
            base.Init(stateManager);
            LimitedResource = limitedResource;
            _resourceView = _stateManager.Views.LimitedResourcesView[limitedResource.Id];
            ContentView iconMediumContentView= _stateManager.Views.ContentsView[_resourceView.IconMedium];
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
            Amount = LimitedResource.Amount;
            // The maximum shown includes the boost.
            Maximum = LimitedResource.Maximum + LimitedResource.Boost;
            MaxLabel.text = " " + GameHelper.GetDigitString(Maximum);
            // The bar needs Amount and Maximum, so it is built after both are read.
            InitProgressBar();
            LimitedResource.Event.Attach(LimitedResource.LimitedResourceEvent.changed, OnResourceChanged, "*UiLimitedResourceView -> Init");
            LimitedResource.Event.Attach(LimitedResource.LimitedResourceEvent.boostChanged, OnResourceBoostChanged, "*UiLimitedResourceView -> Init");
        }

        protected virtual void InitProgressBar()
        {
            // Gold gets a yellow foreground, and every other resource gets blue.
            ProgressForegroundType type = LimitedResource.Id == "gold" ? ProgressForegroundType.Yellow : ProgressForegroundType.Blue;
            GameObject progressBarPrefab = _stateManager.Display.LoadPrefab("progress_bar", false);
            Progress = NGUITools.AddChild(ProgressPlacer.gameObject, progressBarPrefab).GetComponent<Progress>();
            Progress.Init(_stateManager, type, ProgressDirection.Left, Amount, Maximum, ProgressPlacer.width, AmountLabel);
        }

        protected virtual void OnResourceBoostChanged(CoreParams cp, IModelParams param)
        {
            // Only the maximum changes here, while pending _points keep rolling in through Update.
            Maximum = LimitedResource.Maximum + LimitedResource.Boost;
            MaxLabel.text = " " + GameHelper.GetDigitString(Maximum);
            Progress.SetMaximum(Maximum);
            Progress.UpdateProgress(Amount);
        }

        protected virtual void OnResourceChanged(CoreParams cp, IModelParams modelParams)
        {
            ResourcesParams p = (ResourcesParams)modelParams;
            // Queues the difference so that Update shows it in steps.
            _points += p.Amount - p.OldAmount;
        }

        protected override void OnBuyClicked(GameObject go)
        {
            if (_stateManager.Display.CurrentDialog == null)
            {
                // Mobile screens use their own version of the transactions dialog.
                string dialogId = ScreenInfo.IsMobile ? "UITransactionsView_Mobile" : "UITransactionsView";
                _stateManager.Display.ShowDialog(dialogId, new Dictionary<string, object>
                {
                    {"resourceView", _resourceView.Id},
                }
                );
            }
        }

        void Update()
        {
            _time += Time.deltaTime;
            // Every 0.01 s or more, moves a tenth of the pending change into Amount, or all of it
            // once less than ten is left. So 25 pending moves 2, 2, 2, then 1 at a time down to 9,
            // which lands in one tick. Integer division cuts toward zero, so losses step the same
            // way.
            if (_points != 0 && _time >= 0.01f)
            {
                _time = 0;
                int update = _points/10;
                update = update != 0 ? update : _points%10;
                _points -= update;
                Amount += update;
                Progress.UpdateProgress(Amount);
            }
        }

        private void OnDestroy()
        {
            // Nothing was attached if Init never ran.
            if(LimitedResource==null)
                return;
            LimitedResource.Event.Detach(LimitedResource.LimitedResourceEvent.changed,OnResourceChanged);
            LimitedResource.Event.Detach(LimitedResource.LimitedResourceEvent.boostChanged, OnResourceBoostChanged);
        }
    }
}
