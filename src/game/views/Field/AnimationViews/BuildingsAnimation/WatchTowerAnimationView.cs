/*
 * Animates a watch tower shot. Init places the view on the tower and aims a bullet tween from a
 * muzzle point 40 units up to the target cell, measured relative to the tower's cell. Animate
 * fires "Shot" and lets the bullet fly for the tween's duration, then fires "Hit". It destroys the
 * target element's view if the field has one, and logs otherwise. After 1.2 s it hides the bullet
 * and the target cell's effect sprite.
 */
using Assets.game.Components;
using Assets.game.logger;
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class WatchTowerAnimationView : ElementAnimationView
	{
		public TweenPosition BulletTween;

		public GameObject Bullet;

		public GameObject Hit;

		public GameObject Shot;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			base.transform.localPosition = _elementView.transform.localPosition;
			int id = _model.Cell.Id;
			Vector3 vector = ElementView.TransformIndexToPosition(_model.AttackTarget.TargetCell.Id);
			Vector3 vector2 = ElementView.TransformIndexToPosition(id);
			// The hit offset is the target cell minus the tower's cell; a tower at (0, 0) and a
			// target at (200, -100) put the hit at (200, -100) relative to the view.
			Vector3 vector3 = vector - vector2;
			Hit.transform.localPosition = vector3;
			Shot.transform.localPosition = new Vector3(0f, 40f, 0f);
			BulletTween.from = new Vector3(0f, 40f, 0f);
			BulletTween.to = vector3;
			// With ignoreTimeScale false, the tween follows the game's time scale.
			BulletTween.ignoreTimeScale = false;
			BulletTween.ResetToBeginning();
		}

		protected override IEnumerator Animate()
		{
			// The animator may be missing, so each trigger is guarded.
			if (_animator != null)
			{
				_animator.SetTrigger("Shot");
			}
			BulletTween.PlayForward();
			yield return new WaitForSeconds(BulletTween.duration);
			if (_animator != null)
			{
				_animator.SetTrigger("Hit");
			}
			// The target element is destroyed only if the field still holds a view for it.
			if (_model.AttackTarget.TargetElement != null && _fieldView.Elements.ContainsKey(_model.AttackTarget.TargetElement))
			{
				_fieldView.Elements[_model.AttackTarget.TargetElement].DestroyElement();
			}
			else
			{
				GameLogger.Log("WatchTowerAnimationView: nor found target");
			}
			yield return new WaitForSeconds(1.2f);
			Bullet.gameObject.SetActive(false);
			_fieldView[_model.AttackTarget.TargetCell.Id].EffectSprite.enabled = false;
		}
	}
}
