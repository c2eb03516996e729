/*
 * Builds the text for a limited-resource requirement from the RequirementText localization key in
 * the resource's view, using one string for the full, short and rich forms.
 */
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;

namespace Assets.game.views.requirements.requirementStrings
{
    public class LimitedResourceRequirementStringView : RequirementStringView
	{
		public LimitedResourceRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
		    LimitedResourceRequirement data = (LimitedResourceRequirement) requirement;
			LimitedResource limitedResource = data.Path.PathResult.GetResult<LimitedResource>();
		    ResourceView view = stateManager.Views.LimitedResourcesView[limitedResource.Id];

		    var ts = !requirement.Check() ? 0 : long.MaxValue;

			// A null or empty key yields an empty string without a localization lookup; TsEnd is 0
			// when unmet and long.MaxValue when met.
			string str = !string.IsNullOrEmpty(view.RequirementText) ? Localization.Get(view.RequirementText) : string.Empty;
			
			Init(str, str, str, ts);
		}
	}
}
