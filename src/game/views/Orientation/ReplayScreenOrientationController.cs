/*
 * Placers for the replay screen's timeline, enemy level, buttons and record label.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
	public class ReplayScreenOrientationController : OrientationController 
	{
		public GameObject TimeLinePlacer;
		public GameObject EnemyLevelPlacer;
		public GameObject StartButtonPlacer;
		public GameObject HomeButtonPlacer;
		public GameObject RecordLabelPlacer;
	}
}
