/*
 * Map screen placers plus the button grid and drag panel; Root anchoring comes from the base
 * class.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
	public class MapOrientationController : OrientationController 
	{
		public GameObject GlobalMapPlacer;
		public GameObject HomeButtonPlacer;
		public GameObject LeftResourcesPlacer;
		public GameObject RightResourcePlacer;
		public UIGrid ButtonsGrid;
		public GameObject StarterPackButtonPlacer;
		public UIPanel DragRectPanel;
	}
}
