/*
 * Turns the archer figure on an archer tower toward its target when the tower fires. After the
 * shared building handling of the action, only the "Activated" action with at least one target
 * cell changes the figure's facing.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
#pragma warning disable 0618,0612
using Assets.game.stateManager;
#pragma warning restore 0618,0612
using Assets.game.views;
using Assets.game.views.Builder.Buildings.HUD;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Field.ElementsViews;
using Assets.game.views.Field.ElementControllers;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews{
	public class ArcherTowerElementView : BuildingElementView
	{
		public GameObject ArcherCitizen;
		
		public override void Activate(FieldView fieldView, string action, bool hideFx = false)
		{
			base.Activate(fieldView, action, false);
			if (action == "Activated")
			{
				var tower = Model as ArcherTower;
				if (tower.TargetCells.Count > 0)
				{
					
					var targetcell = tower.TargetCells[0];
					
					var targetPos = TransformIndexToPosition(targetcell);
					var towerPos = transform.localPosition;
					
					// Only the first target cell sets the facing. A target to the right (positive
					// x, e.g. target x 100 against tower x 40) yaws the figure by -180 degrees to
					// face right; anything else restores the unrotated pose.
					var direction = (targetPos - towerPos).normalized;
					if (direction.x > 0)
						ArcherCitizen.transform.localRotation = Quaternion.Euler(0,-180,0);
					else
						ArcherCitizen.transform.localRotation = Quaternion.Euler(0,0,0);
					
				}
			}
		}
	}
}
