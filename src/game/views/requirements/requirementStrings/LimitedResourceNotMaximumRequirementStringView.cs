/*
 * Builds the text for a limited-resource-not-at-maximum requirement. It uses the RequirementText
 * localization key from the resource's view, and one string serves as the full, short and rich
 * forms.
 */
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;

namespace Assets.game.views.requirements.requirementStrings
{
	public class LimitedResourceNotMaximumRequirementStringView : RequirementStringView
	{
		public LimitedResourceNotMaximumRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
		    LimitedResourceNotMaximumRequirement data = (LimitedResourceNotMaximumRequirement) requirement;
			LimitedResource limitedResource = data.Path.PathResult.GetResult<LimitedResource>();
		    ResourceView view = stateManager.Views.LimitedResourcesView[limitedResource.Id];

		    var ts = !requirement.Check() ? 0 : long.MaxValue;

			// A null or empty key gives an empty string and skips the localization lookup; TsEnd
			// is 0 when unmet and long.MaxValue when met.
			string str = !string.IsNullOrEmpty(view.RequirementText) ? Localization.Get(view.RequirementText) : string.Empty;
			
			Init(str, str, str, ts);
		}
	}
}
