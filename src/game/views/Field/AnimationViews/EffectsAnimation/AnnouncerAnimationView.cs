/*
 * Builds on the trigger-driven view by keeping its renderer hidden from Init until the end of the
 * frame in which "Play" is set, and hiding it again when stopped.
 */
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
	internal class AnnouncerAnimationView : AnimatorAnimationView
	{
		public Renderer Render;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			Render.enabled = false;
		}

		protected override IEnumerator Animate()
		{
			_animator.SetTrigger("Play");
			// The renderer turns on only after the end of the frame in which the trigger was set.
			yield return new WaitForEndOfFrame();
			Render.enabled = true;
		}

		protected override void OnStopped()
		{
			// The renderer is hidden before the base stop sequence runs.
			Render.enabled = false;
			base.OnStopped();
			_animator.SetTrigger("Reset");
			StartCoroutine(DelaydDestroy());
		}

		private IEnumerator DelaydDestroy()
		{
			yield return new WaitForEndOfFrame();
			DoDestroy();
		}
	}
}
