/*
 * Hides background objects according to which screen is current when Init runs. The screen view's
 * type (PvP, PvE or main screen) picks at most one of the three lists, and every object in that
 * list is deactivated. Nothing here turns objects back on.
 */
using System.Collections.Generic;

using UnityEngine;
using Assets.game.stateManager;
using Assets.game.views;

public class BackgroundElementsVisibilityController : MonoBehaviour
{
	public List<GameObject> TurnOffInPvP = new List<GameObject>();
	public List<GameObject> TurnOffInPvE = new List<GameObject>();
	public List<GameObject> TurnOffInBuilder = new List<GameObject>();

	/// <summary>
	/// If the current screen matches none of the three types, or is null, nothing changes.
	/// </summary>
	public void Init(StateManager stateManager)
	{
		UiScreenView currentScreen = stateManager.Display.CurrentScreen;

		if (currentScreen is UiPvPScreenView)
		{
			foreach (GameObject gameObject in TurnOffInPvP)
			{
				gameObject.SetActive(false);
			}
		}
		else if (currentScreen is UiPvEScreenView)
		{
			foreach (GameObject gameObject in TurnOffInPvE)
			{
				gameObject.SetActive(false);
			}
		}
		else if (currentScreen is UiMainScreenView)
		{
			foreach (GameObject gameObject in TurnOffInBuilder)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
