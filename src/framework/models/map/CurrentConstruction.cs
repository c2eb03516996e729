/*
 * A construction slot that must be bought before it can host work, and that then tracks which
 * building of which template is being upgraded in it. CurrentConstructions assigns work through
 * UpgradeStarted, and once bought the slot listens for upgrade completions so it can free itself.
 * Begin, Complete and Bought events report each change. Initialization must run before Buy,
 * because it builds the Price that Buy pays.
 */
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.buildings;
using assets.framework.models.prices;
using assets.framework.models.requirement;
using assets.framework.models.users;
using Building = Assets.framework.models.buildings.Building;

namespace Assets.framework.models.map {
    public class CurrentConstruction : LazyModel {
        private readonly BuildingTemplates _buildingTemplates;

        public CurrentConstruction(string id, RawNode descrNode, RawNode initNode, CurrentConstructionEvent currentConstructionEvent, IUser user, BuildingTemplates buildingTemplates) : base(id, descrNode, initNode, currentConstructionEvent, user) {
            CurrentConstructionEvent = currentConstructionEvent;
            CurrentBuildingTemplateId = initNode.GetString("building");
            CurrentBuildingId = initNode.GetString("building_id");
            Bought = initNode.GetBool("bought");
            _buildingTemplates = buildingTemplates;
            // A slot saved as bought starts listening at load, leaving it in the same state Buy
            // would.
            if (Bought) {
                Attach();
            }
        }

        public CurrentConstructionEvent CurrentConstructionEvent { get; private set; }
        public IRequirement Requirement { get; private set; }
        public IPrice Price { get; private set; }
        public string CurrentBuildingTemplateId { get; private set; }
        public string CurrentBuildingId { get; private set; }
        public bool Bought { get; private set; }

        private void Attach() {
            _buildingTemplates.Event.Attach(_buildingTemplates.BuildingTemplateEvent.Building.upgrade_completed, OnUpgradeCompleted, "*CurrentConstruction -> CurrentConstruction");
        }

        public void UpgradeStarted(BuildingTemplate buildingTemplate, Building building) {
            CurrentBuildingTemplateId = buildingTemplate.Id;
            CurrentBuildingId = building.Id;
            // Begin is raised without checking Available, so the caller is expected to pick a free
            // slot first.
            Event.Call(CurrentConstructionEvent.Begin, this, new CurrentConstructionParams(), _user);
        }

        /// <summary>
        /// Every bought slot hears every completion, so a slot clears itself and raises Complete
        /// only when both its stored template id and building id match. For example, a slot holding
        /// template A and building 5 ignores a completion for A and building 7.
        /// </summary>
        private void OnUpgradeCompleted(CoreParams cp, IModelParams modelParams) {
            BuildingTemplate buildingTemplate = cp.stack.Get<BuildingTemplate>();
            Building building = cp.stack.GetSelf<Building>();
            if (CurrentBuildingTemplateId == buildingTemplate.Id && CurrentBuildingId == building.Id) {
                CurrentBuildingTemplateId = string.Empty;
                CurrentBuildingId = string.Empty;
                Event.Call(CurrentConstructionEvent.Complete, this, new CurrentConstructionParams(), _user);
            }
        }

        public override void Initialization() {
            Requirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement"), _user);
            Price = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("price"), _user);
        }

        /// <summary>
        /// True when the slot holds no building id and has been bought, that is, when it can take a
        /// new upgrade.
        /// </summary>
        public bool Available {
            get {
                return CurrentBuildingId == string.Empty && Bought;
            }
        }

        /// <summary>
        /// Pays first, then marks the slot bought and subscribes, so completions are tracked only
        /// after payment. Requirement is not checked here.
        /// </summary>
        public void Buy() {
            Price.Pay();
            Bought = true;
            Attach();
            Event.Call(CurrentConstructionEvent.Bought, this, new CurrentConstructionParams(), _user);
        }
    }
}
