/*
 * InitAnchors is empty here, so Start leaves Root unanchored.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
	public class TavernOrientationController : OrientationController 
	{
		protected override void InitAnchors()
		{
		    
		}
	}
}
