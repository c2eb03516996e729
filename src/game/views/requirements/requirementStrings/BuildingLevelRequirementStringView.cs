/*
 * Builds the texts for a building-level requirement from the building's localized name and the
 * required level, with the building view taken from builder map "0".
 */
using Assets.game.stateManager;
using Assets.framework.models.buildings;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class BuildingLevelRequirementStringView : RequirementStringView
	{
		public BuildingLevelRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			BuildingLevelRequirement data = (BuildingLevelRequirement) requirement;
			BuildingTemplate buildingTemplate = data.Path.PathResult.GetResult<BuildingTemplate>();
			var view = stateManager.Views.BuilderMapsView["0"];
			var buildingView = view.BuildingsView[buildingTemplate.Id];

			// The shown level is LevelId plus one, so a LevelId of "2" displays 3; a LevelId that
			// is not numeric makes int.Parse throw.
			var level = int.Parse(data.LevelId) + 1;

		    // A shown level of 1 or lower, such as LevelId "0", uses the build wording instead of
		    // the upgrade wording.
		    var menuDescr = level <= 1 ? "building_level_requirement_build_string_view" : "building_level_requirement_string_view";
            string str = string.Format(Localization.Get(menuDescr), Localization.Get(buildingView.Name), level);
		    string shortStr = string.Format(Localization.Get("building_level_requirement_short_string_view"), Localization.Get(buildingView.Name), level);

		    var ts = !requirement.Check() ? 0 : long.MaxValue;
			Init(str, shortStr, str, ts);
		}
	}
}
