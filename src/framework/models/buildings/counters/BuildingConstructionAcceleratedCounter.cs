/*
 * Quest counter that increments once for every construction speed-up on any building of the
 * template resolved through a Path. Attach and Detach add and remove the handler on the template's
 * shared upgrade_accelerated category. Building.SpeedUp raises that category, so each paid
 * acceleration counts once.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using Assets.framework.models.quests.triggers.counters;
using assets.framework.models.users;

namespace Assets.framework.models.buildings.counters {
	public class BuildingConstructionAcceleratedCounter : Counter {
		private readonly BuildingTemplate _buildingTemplate;

		public BuildingConstructionAcceleratedCounter(RawNode descrNode, CounterEvent counterEvent, IUser user)
			: base(counterEvent, user) {
			var path = Path.Create(user, descrNode.GetNode("path", '/'), (Randoms) user.GetChild("randoms"));
			_buildingTemplate = path.PathResult.GetResult<BuildingTemplate>();
		}

		public override void Attach() {
			_buildingTemplate.Event.Attach(_buildingTemplate.BuildingTemplateEvent.Building.upgrade_accelerated, OnUpgradeAccelerated, "*BuildingConstructionAcceleratedCounter -> Attach");
		}

		public override void Detach() {
			_buildingTemplate.Event.Detach(_buildingTemplate.BuildingTemplateEvent.Building.upgrade_accelerated, OnUpgradeAccelerated);
		}

		private void OnUpgradeAccelerated(CoreParams cp, IModelParams param) {
			Inc();
		}
	}
}
