/*
 * Shows the text of the requirement that the select requirement currently returns, building that
 * requirement's view through the factory. If there is no current requirement, the strings stay
 * null.
 */
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.models.requirement;
using Assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class SelectRequirementStringView : RequirementStringView
	{
		public SelectRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			SelectRequirement data = (SelectRequirement) requirement;
			IRequirement currentReq = data.CurrentRequirement();
			if (!ReferenceEquals(currentReq, null))
			{
				var view = (RequirementStringView) FactoryManager.Instance.Build<StateManager, IRequirement>(typeof (RequirementStringView),
					currentReq.Id(), stateManager, currentReq);

				// The plain string is reused as the rich string, and the TsEnd passed here is
				// overwritten just below from this requirement's own check.
				Init(view.RequirementString, view.RequirementShortString, view.RequirementString, 0);
			}

		    TsEnd = !requirement.Check() ? 0 : long.MaxValue;
		}
	}
}
