/*
 * Computes only an end time for a periodic time-resource requirement. When the requirement is met,
 * the offset To minus the position within the current period is added to the current Unix time.
 * When it is unmet, TsEnd is 0.
 */
using Assets.game.stateManager;
using assets.framework.models.requirement;
using Assets.framework.models.resources.timeResources;
using assets.framework.models.time;

namespace Assets.game.views.requirements.requirementStrings
{
	public class TimeResourcePeriodRequirementStringView : RequirementStringView
	{
		public TimeResourcePeriodRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			TimeResourcePeriodRequirement data = (TimeResourcePeriodRequirement) requirement;

		    long ts = 0;

            if (data.Check())
            {
                TimeResource timeResource = data.Path.PathResult.GetResult<TimeResource>();
                long currentTime = TimeValue.GetUnixTime(0);
                // For example, with now 1000, Amount 100, Period 300 and To 250, elapsed is 900
                // and the position is 0, so TsEnd is 1000 + 250 = 1250.
                double period = currentTime - timeResource.Amount;
                double t = period % data.Period;
                double deltaTime = data.To - t;
                ts = (long) (currentTime + deltaTime);
            }

            Init(string.Empty, string.Empty, string.Empty, ts);
		}
	}
}
