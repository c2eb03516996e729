/*
 * Shows how many achievement rewards are ready to claim on a button badge, and keeps that number
 * current through trigger events. Init walks each unfinished achievement's chain of claim-reward
 * steps. It counts the steps whose inner trigger is done but whose reward is unclaimed, and
 * subscribes to completion of both the inner trigger and the claim. Inner completion raises the
 * shared count and a claim lowers it, and each handler detaches itself after firing. OnDestroy
 * detaches both handlers from every step again, and it relies on Init having set the state
 * manager.
 */
using Assets.game;
using Assets.game.stateManager;
using Assets.framework.models.quests;
using Assets.framework.models.quests.triggers;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class UIAchievementsBtn : MonoBehaviour
{
    public GameObject AvailableAchievementsMarker;
    public UILabel AchievementsCountLabel;

    private StateManager _stateManager;
    /// <summary>
    /// Number of claimable rewards. It starts as Init's total, rises when an inner trigger
    /// completes and falls when a reward is claimed.
    /// </summary>
    private int _count;
	
	public void Init (StateManager stateManager) {
		_stateManager = stateManager;

        var count = 0;
        foreach (var kvp in _stateManager.Player.Achievements)
        {
            if(kvp.Value.IsCompleted()) continue;

            // Each achievement's trigger is cast to a chain, and its entries to claim-reward
            // steps; any other trigger type throws InvalidCastException here.
            var chainTrigger = (ChainTrigger)kvp.Value.Trigger;
            foreach (var trigger in chainTrigger.Triggers)
            {
                var claimRewardTrigger = (ClaimRewardTrigger) trigger.Value;
                // Steps already claimed are neither counted nor watched.
                if (claimRewardTrigger.IsCompleted()) continue;
                if (claimRewardTrigger.Trigger.IsCompleted())
                {
                    count++;
                }
                else
                {
                    // The inner trigger is not done yet, so it is watched and the badge grows when
                    // it finishes.
                    claimRewardTrigger.Trigger.Event.Attach(claimRewardTrigger.Trigger.TriggerEvent.complete,
                        OnClaimRewardInnerTriggerComplete, "*UIAchievementBtn -> Init");
                }
                // Every unclaimed step, whether or not its inner trigger is done, gets the claim
                // listener, so a later claim lowers the count.
                claimRewardTrigger.Event.Attach(claimRewardTrigger.TriggerEvent.complete, OnClaimRewardTriggerComplete,
                    "*UIAchievementBtn -> Init");
            }
        }

        _count = count;
        AvailableAchievementsMarker.SetActive(count > 0);
        // Counts above 99 collapse, e.g. 120 shows "99+".
        AchievementsCountLabel.text = count <= 99 ? count.ToString() : "99+";

        ScreenInfo.OnOrientationChange += OnOrientationChange;
        // Called once directly so the marker is placed for the current orientation before any
        // change event arrives.
        OnOrientationChange();
    }
    
    private void OnOrientationChange() {
        // Portrait on mobile puts the marker above the button at (0, 60); any other layout puts it
        // to the right at (58, 0).
        var isRowView = ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal;
        AvailableAchievementsMarker.transform.localPosition = !isRowView ? new Vector3(58, 0, 0) : new Vector3(0, 60, 0);
    }

    private void OnClaimRewardTriggerComplete(assets.framework.core.events.CoreParams cp,
        assets.framework.core.events.IModelParams param)
    {
        // The sender is read from the event's stack, so one handler serves every step.
        var claimRewardTrigger = cp.stack.GetSelf<Trigger>();
        claimRewardTrigger.Event.Detach(claimRewardTrigger.TriggerEvent.complete, OnClaimRewardTriggerComplete);

        // The count is kept in a field, since the label may show "99+".
        var count = --_count;
        AchievementsCountLabel.text = count <= 99 ? count.ToString() : "99+";
        AvailableAchievementsMarker.SetActive(count > 0);
    }
    
    private void OnClaimRewardInnerTriggerComplete(assets.framework.core.events.CoreParams cp,
        assets.framework.core.events.IModelParams param)
    {
        // The finished inner trigger is detached here, so each step can add to the count at most
        // once through this path.
        var trigger = cp.stack.GetSelf<Trigger>();
        trigger.Event.Detach(trigger.TriggerEvent.complete, OnClaimRewardInnerTriggerComplete);
        
        var count = ++_count;
        AchievementsCountLabel.text = count <= 99 ? count.ToString() : "99+";
        AvailableAchievementsMarker.SetActive(count > 0);
    }

    void OnDestroy() {
        if (ScreenInfo.OnOrientationChange != null) {
            ScreenInfo.OnOrientationChange -= OnOrientationChange;
        }

        // Same walk as Init, so the steps that received listeners in Init get them removed here.
        foreach (var kvp in _stateManager.Player.Achievements)
        {
            if(kvp.Value.IsCompleted()) continue;

            var chainTrigger = (ChainTrigger)kvp.Value.Trigger;
            foreach (var trigger in chainTrigger.Triggers)
            {
                var claimRewardTrigger = (ClaimRewardTrigger) trigger.Value;
                claimRewardTrigger.Event.Detach(claimRewardTrigger.TriggerEvent.complete, OnClaimRewardTriggerComplete);
                
                var innerTrigger = claimRewardTrigger.Trigger;
                innerTrigger.Event.Detach(innerTrigger.TriggerEvent.complete, OnClaimRewardInnerTriggerComplete);
            }
        }
    }
}
