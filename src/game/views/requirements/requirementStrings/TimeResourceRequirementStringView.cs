/*
 * Sets empty text for a time-resource requirement. When met, the resource's Amount is used
 * directly as TsEnd; when unmet, TsEnd is 0.
 */
using Assets.game.stateManager;
using assets.framework.models.requirement;
using Assets.framework.models.resources.timeResources;

namespace Assets.game.views.requirements.requirementStrings
{
	public class TimeResourceRequirementStringView : RequirementStringView
	{
		public TimeResourceRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			TimeResourceRequirement data = (TimeResourceRequirement) requirement;
			TimeResource timeResource = data.Path.PathResult.GetResult<TimeResource>();

		    var ts = !data.Check() ? 0 : timeResource.Amount;

			Init(string.Empty, string.Empty, string.Empty, ts);
		}
	}
}
