/*
 * Counts building constructions started for a quest counter. The constructor resolves one
 * BuildingTemplate from the description's "path" node, and Attach subscribes one handler to both
 * its upgrade_started and buy events, each adding 1 to the count. Buying a building therefore
 * counts as a start just as an upgrade does. Detach must remove both subscriptions with the same
 * handler.
 */
using assets.framework.core.models;
using Assets.framework.models.quests.triggers;
using Assets.framework.models.quests.triggers.counters;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using Assets.framework.models.buildings;
using assets.framework.models.paths;
using Assets.framework.models.quests;
using assets.framework.models.users;

namespace Assets.framework.models.buildings.counters
{
    public class BuildingConstructionStartedCounter : Counter
    {
        private readonly BuildingTemplate _buildingTemplate;

        #region Constructors

        public BuildingConstructionStartedCounter(RawNode descrNode, CounterEvent counterEvent, IUser user)
            : base(counterEvent, user)
        {
            Path path = Path.Create ( user, descrNode.GetNode ( "path", '/' ), ( assets.framework.models.randoms.Randoms ) user.GetChild ( "randoms" ) );
			
            _buildingTemplate = path.PathResult.GetResult<BuildingTemplate>();
        }

        #endregion

        #region Public methods

        public override void Attach()
        {
			_buildingTemplate.Event.Attach(_buildingTemplate.BuildingTemplateEvent.Building.upgrade_started,
				OnUpgradeStarted, "*BuildingConstructionStartedCounter -> Attach" );
			
			// Buy events share OnUpgradeStarted, so a purchase and an upgrade start each add 1 to
			// the same count.
			_buildingTemplate.Event.Attach(_buildingTemplate.BuildingTemplateEvent.Building.buy,
				OnUpgradeStarted, "*BuildingConstructionStartedCounter -> Attach" );
        }

        public override void Detach()
        {
			// Both detaches mirror the two attaches; dropping one would leave that event still
			// incrementing after the counter is detached.
			_buildingTemplate.Event.Detach(_buildingTemplate.BuildingTemplateEvent.Building.upgrade_started, OnUpgradeStarted);
			_buildingTemplate.Event.Detach(_buildingTemplate.BuildingTemplateEvent.Building.buy, OnUpgradeStarted);
			
        }

        #endregion

        #region Private methods

        private void OnUpgradeStarted(CoreParams cp, IModelParams param)
        {
            Inc(1);
        }

        #endregion
    }
}
