/*
 * Limited-resource view whose bar is drawn inverted, in gray, from the right, and which applies
 * boost changes to the shown amount at once.
 */
using assets.framework.core.events;
using assets.framework.models.resources.resources;
using Assets.game.Components.ResourcesLoad;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.Components.Resources
{
    public class UiLimitedResourceUncountableView: UiLimitedResourceView
    {
        protected override void InitProgressBar()
        {
            GameObject progressBarPrefab = _stateManager.Display.LoadPrefab("progress_bar_inverse", false);
            Progress = NGUITools.AddChild(ProgressPlacer.gameObject, progressBarPrefab).GetComponent<ProgressInverse>();
            Progress.Init(_stateManager, ProgressForegroundType.Gray, ProgressDirection.Right, Amount, Maximum, ProgressPlacer.width, AmountLabel);
        }

        /// <summary>
        /// Takes the amount change carried by the event out of the pending _points that the base
        /// Update works through, and adds it straight to Amount. It then redraws the boosted
        /// maximum, its label and the bar.
        /// </summary>
        protected override void OnResourceBoostChanged(CoreParams cp, IModelParams modelParams)
        {
            ResourcesParams p = (ResourcesParams)modelParams;
            int updateAmount = p.Amount - p.OldAmount;
            _points -= updateAmount;
            Amount += updateAmount;
            Maximum = LimitedResource.Maximum + LimitedResource.Boost;
            MaxLabel.text = " " + GameHelper.GetDigitString(Maximum);
            Progress.SetMaximum(Maximum);
            Progress.UpdateProgress(Amount);
        }
    }
}
