/*
 * Appends each Input call's string, after logging it, to the static LastInput, which LateUpdate
 * empties every frame.
 */
using Assets.game.logger;
using UnityEngine;

namespace Assets.game.input
{
	public class InputChecker : MonoBehaviour
	{
	    public InputChecker()
	    {
	        
	    }

		public static string LastInput { get; private set; }

		public void Input(string inputString)
		{
			GameLogger.Log("Input -> " + inputString);
			LastInput += inputString;
		}

		private void LateUpdate()
		{
			LastInput = string.Empty;
		}
	}
}
