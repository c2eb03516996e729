/*
 * Builds a copy of a booster's view under Root, then flies Root along a curved path to the booster
 * cell given in the parameters while a scale tween pulses it. When the flight ends, the cell plays
 * its "Refill" state and the effect destroys itself. The flight is delayed by the same 0.2 s that
 * the scale pulse lasts, so the pulse finishes before the movement starts.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.game.views.Boosters;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using Assets.game.stateManager;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
    class BoosterBuyAnimationView : ParticleAnimationView
    {
        public GameObject Root;
        SplineAnimation _tweenPos;
        TweenScale _tweenScale;
        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            var boosterCellView = GetParam<UiBoosterCellView>("booster_cell_view");
			BoosterViewObject boosterView = _stateManager.Display.AddChild(Root, "BoosterViewObject", true).GetComponent<BoosterViewObject>();
            boosterView.SetBooster(_stateManager, boosterCellView.BoosterView);
            boosterView.OverlayIcon.enabled = false;

            // Reuses an existing component before adding one, so running Init again on the same
            // object does not stack extra tweens.
            _tweenPos = Root.GetComponent<SplineAnimation>() ?? Root.AddComponent<SplineAnimation>();
            _tweenPos.Delay = 0.2f;
            _tweenPos.Duration = 0.3f;
            // Zero slope at the start and slope 3 at the end make the flight start slowly and
            // speed up into the cell.
            _tweenPos.Curve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1f, 1f, 3, 3));
            _tweenPos.From = Vector3.zero;
            // The cell's world position is converted into Root's local space to match the From of
            // zero.
            _tweenPos.To = Root.transform.InverseTransformPoint(boosterCellView.transform.position);
            // The control point is the midpoint moved by a random vertical offset (integer
            // Random.Range, so -150 to 149), which bends each flight's arc differently.
            _tweenPos.Point = SplineAnimation.LineMiddle(_tweenPos.From, _tweenPos.To)
											 + new Vector3(0, Random.Range(-150, 150));
			_tweenPos.OnAnimated += (sender =>
				{
					boosterCellView.PlayState("Refill");
					DoDestroy();
				}); 
			
			_tweenScale = Root.GetComponent<TweenScale>() ?? Root.gameObject.AddComponent<TweenScale>();
            _tweenScale.duration = 0.2f;
            // Both ends are 0 with tangents 4 and -4, which puts the curve at 1 halfway, so the
            // scale goes from 1 to 1.25 and back to 1.
            _tweenScale.animationCurve = new AnimationCurve(new Keyframe(0, 0, 4, 4), new Keyframe(1f, 0f, -4, -4));
            _tweenScale.from = Vector3.one;
            _tweenScale.to = Vector3.one * 1.25f;
            _tweenScale.ResetToBeginning();
            // Left disabled after the reset; PlayForward below is what starts it.
            _tweenScale.enabled = !true;

            _tweenScale.PlayForward();
            _tweenPos.Play();
            Play();
        }
    }
}
