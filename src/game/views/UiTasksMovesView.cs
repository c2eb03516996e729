/*
 * After the base background scaling, places MoveObjectPlacer 10 units above the root widget's
 * height, keeping its x.
 */
using UnityEngine;

namespace Assets.game.views
{
	public class UiTasksMovesView : UiTasksView
	{
		public GameObject MoveObjectPlacer;

		protected override void ScaleBackground()
		{
			base.ScaleBackground();
			var localPos = MoveObjectPlacer.transform.localPosition;
			MoveObjectPlacer.transform.localPosition = new Vector3(localPos.x, RootWidget.height + 10);
		}
	}
}
