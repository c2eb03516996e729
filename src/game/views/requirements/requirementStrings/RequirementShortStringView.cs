/*
 * Base for short requirement texts. The constructor only keeps the StateManager, and
 * RequirementString stays null until a subclass calls Init.
 */
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class RequirementShortStringView
	{
		protected StateManager StateManager;

		public RequirementShortStringView(StateManager stateManager, IRequirement requirement)
		{
			StateManager = stateManager;
		}

		public string RequirementString { get; private set; }

		protected void Init(string requirementString)
		{
			RequirementString = requirementString;
		}
	}
}
