/*
 * Starts the animator with Play(0) when animated, and calls StopPlayback after the base stop
 * handling.
 */
using Assets.game.stateManager;
using System.Collections;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
	public class AnimationClipAnimationView : AnimationView
	{
		protected override IEnumerator Animate()
		{
			_animator.Play(0);
			yield break;
		}

		protected override void OnStopped()
		{
			base.OnStopped();
			_animator.StopPlayback();
		}
	}
}
