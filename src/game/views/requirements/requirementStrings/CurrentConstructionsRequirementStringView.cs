/*
 * Gives a current-constructions requirement no text, so its strings stay null; TsEnd is 0 when
 * unmet and long.MaxValue when met.
 */
using Assets.game.stateManager;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class CurrentConstructionsRequirementStringView : RequirementStringView
	{
		public CurrentConstructionsRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			TsEnd = !requirement.Check() ? 0 : long.MaxValue;
		}
	}
}
