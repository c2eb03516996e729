/*
 * Polls the player's presents once a second and shows how many are claimable on a button badge.
 * Init starts the polling coroutine on the first UIRoot rather than on this object, so OnDestroy
 * has to stop it there explicitly. Each tick counts presents through GetAmountOfPresents and
 * toggles the marker, and an orientation handler moves the marker when the screen turns.
 */
using Assets.game.stateManager;
using Assets.framework.models.presents;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.framework.models.friendsEnergy;
using Assets.game;

// ReSharper disable once CheckNamespace
public class UIPresentsBtn : MonoBehaviour
{
    public GameObject AvailablePresentsMarker;
    public UILabel CountLabel;

    private StateManager _stateManager;
    private Coroutine _checkPresentsCoroutine;


    public void Init (StateManager stateManager)
    {
        _stateManager = stateManager;

        // Running on UIRoot.list[0] ties the coroutine to that object, not to this button; at
        // least one UIRoot must exist.
        _checkPresentsCoroutine = UIRoot.list[0].StartCoroutine(CheckPresents());

        ScreenInfo.OnOrientationChange += OnOrientationChange;
        OnOrientationChange();
    }
    
    private int GetAmountOfPresents()
    {
		PresentsEnergy energyPresents = _stateManager.Player.PresentsEnergy;
        int countPresents = 0;
        // Counting is per income entry, not per present: a present that passes both checks and has
        // two incomes with a positive Count adds 2.
        foreach (var present in _stateManager.Player.Presents)
        {
            if(present.Value.ReceiveRequirement.Check() == false) continue;
            if(present.Value.CheckAvailable() == false) continue;
			foreach(var income in present.Value.Income) {
				// An income is skipped when energy cannot be sent for its key and the present has
				// a reply id.
				if(energyPresents.CheckSend(income.Key) == false && !string.IsNullOrEmpty(present.Value.ReplyId))
					continue;
				if(income.Value.Count > 0)
					countPresents ++;
			}
        }

	    return countPresents;
    }
    
    private void OnOrientationChange() {
        var isRowView = ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal;
        AvailablePresentsMarker.transform.localPosition = !isRowView ? new Vector3(58, 0, 0) : new Vector3(0, 60, 0);
    }

    private IEnumerator CheckPresents()
    {
        while (true)
        {
            var presentsAmount = GetAmountOfPresents();
            if (presentsAmount > 0)
            {
                if (!AvailablePresentsMarker.activeSelf)
                {
                    AvailablePresentsMarker.SetActive(true);
                }
                // The label is only written while the amount is positive; at zero the marker is
                // hidden and the old text stays on it.
                CountLabel.text = presentsAmount <= 99 ? presentsAmount.ToString() : "99+";
            }
            else if (AvailablePresentsMarker.activeSelf)
            {
                AvailablePresentsMarker.SetActive(false);
            }
            // Uses one second of scaled game time between checks.
            yield return new WaitForSeconds(1);
        }
    }

    void OnDestroy() {
        if (ScreenInfo.OnOrientationChange != null) {
            ScreenInfo.OnOrientationChange -= OnOrientationChange;
        }

        // Stopped only when a UIRoot still exists, since the coroutine runs on the first one.
        if (UIRoot.list.Count > 0)
        {
            UIRoot.list[0].StopCoroutine(_checkPresentsCoroutine);
        }
    }
}
