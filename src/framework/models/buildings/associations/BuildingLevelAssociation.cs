/*
 * Quest association that completes once a building of a given template reaches a configured level.
 * The template is resolved through a Path when the association is built. Attach completes at once
 * if Check already passes. Otherwise it listens for upgrade completions on the template's shared
 * building event. CurrentValue and TargetValue report progress as one-based levels.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.models.users;

namespace Assets.framework.models.buildings.associations {
	public class BuildingLevelAssociation : Association {
		private readonly BuildingTemplate _buildingTemplate;
		private readonly string _levelId;
		public BuildingLevelAssociation(RawNode descrNode, AssociationEvent associationEvent, IUser user) : base(descrNode, associationEvent, user) {
			var path = Path.Create(user, descrNode.GetNode("path", '/'), (Randoms) user.GetChild("randoms"));
			_buildingTemplate = path.PathResult.GetResult<BuildingTemplate>();
			_levelId = descrNode.GetString("level",string.Empty);
		}

		public override void Attach() {
			if (Check()) {
				Complete();
			} else {
				// Because all buildings of the template share one BuildingEvent, an upgrade of any
				// of them reaches the handler.
				_buildingTemplate.Event.Attach(_buildingTemplate.BuildingTemplateEvent.Building.upgrade_completed, OnUpgradeCompleted, "*BuildingLevelAssociation -> Attach");
			}
		}

		public override void Detach() {
			_buildingTemplate.Event.Detach(_buildingTemplate.BuildingTemplateEvent.Building.upgrade_completed, OnUpgradeCompleted);
		}

		private void OnUpgradeCompleted(CoreParams cp, IModelParams param) {
			var p = (BuildingParams) param;
			// The payload's Level is the newly reached level, compared numerically with the
			// target.
			if (int.Parse(p.Level.Id) >= int.Parse(_levelId)) {
				Complete();
			}
		}

		public override int CurrentValue() {
			// Returns 0 with no buildings, so that "none built" differs from a building at level
			// 0, which reports 1.
			if (_buildingTemplate.GetCollection().Count == 0) return 0;
			var maxLevel = 0;
			foreach (var item in _buildingTemplate.GetCollection()) {
				var building = (Building) item.Value;
				var level = int.Parse(building.Level.Id);
				if (level >= maxLevel)
					maxLevel = level;
			}
			// Adds one to turn the zero-based level into progress. For example, buildings at
			// levels 0 and 2 report 3.
			return maxLevel + 1;
		}

		public override int TargetValue() {
			// A target of "2" gives 3, which matches CurrentValue once any building reaches level
			// 2.
			return int.Parse(_levelId) + 1;
		}
	}
}
