/*
 * Builds the text for a static-resource-equal requirement from the RequirementText key in the
 * resource's view, with one string used for the full, short and rich forms.
 */
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using assets.framework.models.requirement;
using assets.framework.models.resources.staticResources;

namespace Assets.game.views.requirements.requirementStrings
{
	public class StaticResourceEqualRequirementStringView : RequirementStringView
	{
		public StaticResourceEqualRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
		    StaticResourceEqualRequirement data = (StaticResourceEqualRequirement) requirement;
			StaticResource staticResource = data.Path.PathResult.GetResult<StaticResource>();
		    ResourceView view = stateManager.Views.StaticResourcesView[staticResource.Id];

		    var ts = !requirement.Check() ? 0 : long.MaxValue;

			// A null or empty key yields an empty string without a lookup; TsEnd is 0 when unmet
			// and long.MaxValue when met.
			string str = !string.IsNullOrEmpty(view.RequirementText) ? Localization.Get(view.RequirementText) : string.Empty;
			
			Init(str, str, str, ts);
		}
	}
}
