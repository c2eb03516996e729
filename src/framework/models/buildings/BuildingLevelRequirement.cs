/*
 * Requirement that passes when any building of the template resolved through Path has reached at
 * least the configured level.
 */
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.framework.models.buildings {
	public class BuildingLevelRequirement : Requirement {
		public string LevelId;

		public BuildingLevelRequirement(RawNode rawNode, IUser user) : base(rawNode, user) {
			LevelId = rawNode.GetString("level", string.Empty);
		}

		public override bool Check() {
			var template = Path.PathResult.GetResult<BuildingTemplate>();
			foreach (var item in template.GetCollection()) {
				var building = (Building) item.Value;
				// For example, with a target of "2", buildings at levels 0 and 3 pass because of
				// the 3. With no buildings, the check returns false.
				if (int.Parse(building.Level.Id) >= int.Parse(LevelId)) {
					return true;
				}
			}
			return false;
		}
	}
}
