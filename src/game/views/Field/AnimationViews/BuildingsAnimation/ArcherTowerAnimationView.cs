/*
 * Animates an archer tower shot: an arrow flies along a curved spline from just above the tower to
 * the cell of the first damaged element, turning each frame to face the way it moves. When the
 * spline finishes, the trail particles are cut off, the arrow is hidden, a hit sound plays, and a
 * one-second timer calls Stop, which destroys the view. OnDestroyed disposes that timer.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class ArcherTowerAnimationView : ElementAnimationView
	{
		public SpriteRenderer ArrowSprite;
		public ParticleSystem particle;

		private Vector3 _pos;

		private Vector3 _oldPos;

		private SplineAnimation _splineAnimation;

		private Timer _timer;

		private bool _isFlyArrow;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			// The arrow starts 100 units above the tower, rotated -90 degrees, which is the angle
			// Update gives for straight upward travel (90 - 180).
			base.transform.localPosition = _elementView.transform.localPosition + new Vector3(0f, 100f);
			base.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
			_splineAnimation = GetComponent<SplineAnimation>();
			_splineAnimation.OnAnimated += FinishFlyArrow;
			_splineAnimation.Duration = 0.4f;
			_splineAnimation.From = base.transform.localPosition;
			// DamageElements must hold at least one element; First throws on an empty sequence.
			ElementBase elementBase = _model.AttackTarget.DamageElements.First();
			int id = elementBase.Cell.Id;
			_splineAnimation.To = ElementView.TransformIndexToPosition(id);
			// The control point sits over the middle of the path, 360 units above the higher end,
			// so the arrow arcs upward; for example, from y 100 to y -200 gives a control y of
			// 460.
			float num = (_splineAnimation.To.y <= _splineAnimation.From.y) ? _splineAnimation.From.y : _splineAnimation.To.y;
			_splineAnimation.Point = new Vector2(SplineAnimation.LineMiddle(_splineAnimation.From, _splineAnimation.To).x, num + 360f);
			// The arrow stays hidden until Update first sees the view move.
			ArrowSprite.enabled = false;
			_isFlyArrow = false;
			_oldPos = base.transform.localPosition;
		}

		private void FinishFlyArrow(SplineAnimation sender)
		{
			if (particle != null)
			{
				// One slot more than the current count is allocated; only the num particles
				// actually returned get lifetime 0 and are written back, which removes them at
				// once.
				ParticleSystem.Particle[] array = new ParticleSystem.Particle[particle.GetComponent<ParticleSystem>().particleCount + 1];
				int num = particle.GetComponent<ParticleSystem>().GetParticles(array);
				for (int i = 0; i < num; i++)
				{
					array[i].lifetime = 0f;
				}
				particle.GetComponent<ParticleSystem>().SetParticles(array, num);
			}
			ArrowSprite.enabled = false;
			_stateManager.SoundManager.PlayFxSound("archer_tower_hit", Assets.game.Components.ChannelType.Center, Assets.game.Components.LoopType.None, -1f, 1f);
			// The timer is kept so that OnDestroyed can dispose it if the view goes away before
			// the second has passed.
			_timer = Timer.Create(1f, delegate ()
			{
				Stop();
			}, true);
		}

		protected override IEnumerator Animate()
		{
			_splineAnimation.Play();
			yield break;
		}

		protected override void OnStopped()
		{
			DoDestroy();
		}

		public override void OnDestroyed()
		{
			base.OnDestroyed();
			if (_timer != null)
			{
				_timer.Dispose();
			}
		}

		private void Update()
		{
			if (ArrowSprite == null && IsPlaying)
			{
				return;
			}
			_pos = base.transform.localPosition;
			// Direction is the movement since the previous frame; a zero vector leaves the
			// rotation as it was.
			Vector3 direction = _pos - _oldPos;
			if (direction.magnitude != 0f)
			{
				if (!_isFlyArrow)
				{
					_isFlyArrow = true;
					ArrowSprite.enabled = true;
				}
				direction = direction.normalized;
				// 57.29578 converts radians to degrees; moving straight right gives 0, so z
				// becomes -180.
				float z = Mathf.Atan2(direction.y, direction.x) * 57.29578f;
				base.transform.localRotation = Quaternion.Euler(0f, 0f, z - 180f);
			}
			_oldPos = _pos;
		}
	}
}
