/*
 * Builds the text for a static-resource requirement from the RequirementText key in the resource's
 * view, using one string for the full, short and rich forms.
 */
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using assets.framework.models.requirement;
using assets.framework.models.resources.staticResources;

namespace Assets.game.views.requirements.requirementStrings
{
    public class StaticResourceRequirementStringView : RequirementStringView
	{
		public StaticResourceRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
		    StaticResourceRequirement data = (StaticResourceRequirement) requirement;
			StaticResource staticResource = data.Path.PathResult.GetResult<StaticResource>();
		    ResourceView view = stateManager.Views.StaticResourcesView[staticResource.Id];

		    var ts = !requirement.Check() ? 0 : long.MaxValue;

			// A null or empty key gives an empty string with no lookup; TsEnd is 0 when unmet and
			// long.MaxValue when met.
			string str = !string.IsNullOrEmpty(view.RequirementText) ? Localization.Get(view.RequirementText) : string.Empty;
			
			Init(str, str, str, ts);
		}
	}
}
