/*
 * Requirement that passes when any building of the template found through Path sits at exactly the
 * configured level.
 */
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.framework.models.buildings {
	public class BuildingLevelEqualRequirement : BuildingLevelRequirement {
		public BuildingLevelEqualRequirement(RawNode rawNode, IUser user) : base(rawNode, user) { }

		public override bool Check() {
			var template = Path.PathResult.GetResult<BuildingTemplate>();
			foreach (var item in template.GetCollection()) {
				var building = (Building) item.Value;
				// Ids are compared as integers. With no buildings, the loop is skipped and the
				// check fails.
				if (int.Parse(building.Level.Id) == int.Parse(LevelId)) {
					return true;
				}
			}
			return false;
		}
	}
}
