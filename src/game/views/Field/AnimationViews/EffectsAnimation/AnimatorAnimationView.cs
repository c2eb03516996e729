/*
 * Starts the animator with a "Play" trigger. On stop it runs the base handling, sets "Reset", and
 * destroys the view at the end of the current frame rather than at once.
 */
using Assets.game.stateManager;
using System.Collections;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
	public class AnimatorAnimationView : AnimationView
	{
		protected override IEnumerator Animate()
		{
			_animator.SetTrigger("Play");
			yield break;
		}

		protected override void OnStopped()
		{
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
