/*
 * Places the effect on the dragon element's position and fires its "Activate" trigger during Init,
 * leaving Animate to the base class.
 */
using Assets.game.stateManager;
using System.Collections.Generic;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class DragonAnimationView : ElementAnimationView
	{
		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			base.transform.localPosition = _elementView.transform.localPosition;
			_animator.SetTrigger("Activate");
		}
	}
}
