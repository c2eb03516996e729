/*
 * Slides the ballista view from the tower's position to the lowest-numbered target cell over half
 * a second, then stops and destroys itself when the tween finishes. If the model is not a
 * Ballista, the tween is left unconfigured.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class BallistaAnimationView : ElementAnimationView
	{
		private TweenPosition _tweenPos;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			_tweenPos = GetComponent<TweenPosition>();
			// Stop is registered as a one-shot finish handler, so reaching the target ends the
			// animation.
			_tweenPos.AddOnFinished(base.Stop, true);
			Ballista ballista = _model as Ballista;
			if (ballista != null)
			{
				Vector3 vector = ElementView.TransformIndexToPosition(ballista.TargetCells.Min());
				_tweenPos.from = _elementView.transform.localPosition;
				_tweenPos.to = vector;
				_tweenPos.duration = 0.5f;
				_tweenPos.ResetToBeginning();
			}
		}

		protected override IEnumerator Animate()
		{
			_tweenPos.PlayForward();
			yield break;
		}

		protected override void OnStopped()
		{
			DoDestroy();
		}
	}
}
