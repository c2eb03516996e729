/*
 * Does nothing: Init skips base.Init, so no parameters are read, and Animate finishes at once.
 */
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class DomeAnimationView : ElementAnimationView
	{
		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
		}

		protected override IEnumerator Animate()
		{
			yield break;
		}
	}
}
