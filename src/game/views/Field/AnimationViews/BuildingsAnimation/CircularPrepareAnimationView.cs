/*
 * Shows a rotating circle that fades in over about 1.5 seconds and keeps spinning until it is
 * stopped; stopping hides it again.
 */
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class CircularPrepareAnimationView : ElementAnimationView
	{
		private const float SpeedRotate = -0.9f;

		private const float TimeAlfa = 1.5f;

		private const float DTimeAnimation = 0.01f;

		public Renderer RenderFront;

		public GameObject Circus;

		public Transform RotateObject;

		private Material _material;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			// Gives this view its own material copy, whose alpha the fade then changes.
			_material = new Material(RenderFront.material);
			RenderFront.material = _material;
			Circus.SetActive(false);
		}

		protected override IEnumerator Animate()
		{
			Circus.SetActive(true);
			float alfa = 0f;
			// This loop has no exit, so the circle keeps going until Stop is called.
			while (true)
			{
				if (alfa < 1f)
				{
					// The step is DTimeAnimation / TimeAlfa = 0.01 / 1.5, so alpha reaches 1 after
					// about 150 steps.
					alfa += 0.0066666664f;
					_material.SetColor("_Color", new Color(1f, 1f, 1f, alfa));
				}
				// Each step turns 360 * -0.9 * 0.01 = -3.24 degrees about the up axis.
				RotateObject.Rotate(Vector3.up * 360f * SpeedRotate * DTimeAnimation);
				yield return new WaitForSeconds(DTimeAnimation);
			}
		}

		protected override void OnStopped()
		{
			base.OnStopped();
			Circus.SetActive(false);
		}
	}
}
