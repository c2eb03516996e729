/*
 * Animates a beetle building dropping from one cell to another when it fires. The shared building
 * handling runs first, then the position tween is rebuilt from the model's two cell ids and
 * replayed.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
#pragma warning disable 0618,0612
using Assets.game.stateManager;
#pragma warning restore 0618,0612
using Assets.game.views;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Field.ElementsViews;
using Assets.game.views.Field.ElementControllers;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews{
	class  BeetleElementView : BuildingElementView
	{
		public override void Activate(FieldView fieldView, string action, bool hideFx = false)
		{
			base.Activate(fieldView, action, false);
			if (action == "Activated")
			{
				var beetle = Model as Beetle;
				// An UpCellId of -1 means there is no drop to show, so the tween is left
				// untouched.
				if (beetle.UpCellId == -1) return;

				ResetTween(_tweenPosition);
				// Keys on the 0–1 progress curve: the beetle holds at the up cell until 0.3, pulls
				// back slightly past it (-0.15) by 0.6, then snaps to the down cell by 0.9.
				_tweenPosition.animationCurve = new AnimationCurve(new[] {new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.3f, 0, 0f, 0f), new Keyframe(0.6f, -0.15f, 0.3f, 0.3f), new Keyframe(0.9f, 1f, 10f, 8f), new Keyframe(1f, 1f, -7f, -7f)});
				_tweenPosition.from = ElementView.TransformIndexToPosition(beetle.UpCellId);
				_tweenPosition.to = ElementView.TransformIndexToPosition(beetle.DownCellId);
				// The tween runs 0.1 s longer than the model's activation, e.g. 0.5 s becomes 0.6
				// s.
				_tweenPosition.duration = beetle.ActivateDuration + 0.1f;
				_tweenPosition.ResetToBeginning();
				_tweenPosition.PlayForward();
			}

		}
	}
}
