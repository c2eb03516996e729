/*
 * Sets Drawable to 0, which hides the requirement, when it is unmet, and to 1 when it is met; all
 * three strings are empty.
 */
using Assets.game.stateManager;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class VersionRequirementStringView : RequirementStringView
	{
		public VersionRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			Drawable = !requirement.Check() ? 0 : 1;
			var str = string.Empty;

            var ts = !requirement.Check() ? 0 : long.MaxValue;
            Init(str, str, str, ts);
		}
	}
}
