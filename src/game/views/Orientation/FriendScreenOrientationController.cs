/*
 * Placers for the friend screen's info panel and home button.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
	public class FriendScreenOrientationController : OrientationController 
	{
		public GameObject InfoPlacer;
		public GameObject HomeButtonPlacer;
	}
}
