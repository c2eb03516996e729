/*
 * Handles a requirement that negates an inner one. It builds the inner requirement's view only to
 * invert that view's visibility and sets empty text.
 */
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.models.requirement;
using Assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class NotRequirementStringView : RequirementStringView
	{
		public NotRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			NotRequirement data = requirement as NotRequirement;
			IRequirement reqData = data.Requirement();

			var view = (RequirementStringView) FactoryManager.Instance.Build<StateManager, IRequirement>(typeof (RequirementStringView),
				reqData.Id(), stateManager, reqData);

		    // A Drawable of -1 stays -1, 0 becomes 1, and any other value becomes 0; for example,
		    // an inner view hidden with 0 makes this view drawable.
		    Drawable = view.Drawable != -1 ? (view.Drawable != 0 ? 0 : 1) : -1;

		    var ts = !data.Check() ? 0 : long.MaxValue;

			Init(string.Empty, string.Empty, string.Empty, ts);
		}
	}
}
