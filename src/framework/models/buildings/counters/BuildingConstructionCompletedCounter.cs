/*
 * Counts completed building upgrades for a quest counter. The constructor resolves one
 * BuildingTemplate from the description's "path" node, and Attach subscribes to that template's
 * upgrade_completed event. Every such event adds 1 through the inherited Inc. Detach removes the
 * same handler, so events raised while detached are not counted.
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
    public class BuildingConstructionCompletedCounter : Counter
    {
        private readonly BuildingTemplate _buildingTemplate;

        #region Constructors

        public BuildingConstructionCompletedCounter(RawNode descrNode, CounterEvent counterEvent, IUser user)
            : base(counterEvent, user)
        {
			// The path is resolved against the user with the user's "randoms" child, once at
			// construction; the template found here is the only one this counter listens to.
			Path path = Path.Create ( user, descrNode.GetNode ( "path", '/' ), ( assets.framework.models.randoms.Randoms ) user.GetChild ( "randoms" ) );
			
            _buildingTemplate = path.PathResult.GetResult<BuildingTemplate>();
        }

        #endregion

        #region Public methods

        public override void Attach()
        {
			_buildingTemplate.Event.Attach(_buildingTemplate.BuildingTemplateEvent.Building.upgrade_completed,
            	OnUpgradeCompleted ,"*BuildingConstructionCompletedCounter -> Attach" );
        }

        public override void Detach()
        {
			_buildingTemplate.Event.Detach(_buildingTemplate.BuildingTemplateEvent.Building.upgrade_completed, OnUpgradeCompleted);
        }

        #endregion

        #region Private methods

        private void OnUpgradeCompleted(CoreParams cp, IModelParams param)
        {
            Inc(1);
        }

        #endregion
    }
}
