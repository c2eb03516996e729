/*
 * A collection of construction slots that assigns upgrades to them. At construction it subscribes
 * to the building templates' upgrade_started and buy events, and hands each such event to the
 * first free slot, which records the building. Slots are created lazily and receive the templates
 * so they can hear upgrade completions.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.framework.models.buildings;
using assets.framework.models.users;
using Building = Assets.framework.models.buildings.Building;

namespace Assets.framework.models.map {
    public class CurrentConstructions : LazyModels<CurrentConstruction> {
        private readonly BuildingTemplates _buildingTemplates;

        public CurrentConstructions(string key, RawNode descrNode, RawNode initNode, CurrentConstructionEvent modelEvent, IUser user, BuildingTemplates buildingTemplates)
            : base(key, descrNode, initNode, modelEvent, user) {
            CurrentConstructionEvent = modelEvent;
            buildingTemplates.Event.Attach(buildingTemplates.BuildingTemplateEvent.Building.upgrade_started, OnUpgradeStarted, "*CurrentConstruction -> CurrentConstruction");
            // Buying a building is handled the same way as starting an upgrade, so a purchase also
            // occupies a slot.
            buildingTemplates.Event.Attach(buildingTemplates.BuildingTemplateEvent.Building.buy, OnUpgradeStarted, "*CurrentConstruction -> CurrentConstruction");
            _buildingTemplates = buildingTemplates;
        }

        public CurrentConstructionEvent CurrentConstructionEvent { get; private set; }

        public override CurrentConstruction PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) {
            return new CurrentConstruction(key, descrNode, initNode, (CurrentConstructionEvent) modelEvent, user, _buildingTemplates);
        }

        /// <summary>
        /// The template and building are taken from the event's stack. The chosen slot is the first
        /// available one in the collection's enumeration order.
        /// </summary>
        private void OnUpgradeStarted(CoreParams cp, IModelParams modelParams) {
            BuildingTemplate buildingTemplate = cp.stack.Get<BuildingTemplate>();
            Building building = cp.stack.GetSelf<Building>();
            CurrentConstruction currentConstruction = GetFreeConstruction();
            currentConstruction.UpgradeStarted(buildingTemplate, building);
        }

        /// <summary>
        /// Returns the first slot that is bought and empty, or null when there is none.
        /// </summary>
        private CurrentConstruction GetFreeConstruction() {
            foreach (var pair in _items) {
                if (pair.Value.Available) {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the same scan as GetFreeConstruction but only reports whether a free slot exists.
        /// An empty collection gives false.
        /// </summary>
        public bool CheckFreeConstruction() {
            foreach (var pair in _items) {
                if (pair.Value.Available) {
                    return true;
                }
            }
            return false;
        }
    }
}
