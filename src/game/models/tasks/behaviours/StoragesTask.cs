/*
 * Defines a task whose Check accepts only buildings that are gold or food storages. A building
 * qualifies through its BaseElement or its BaseBuildingForIllusion, so illusion buildings based on
 * a storage also count.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;

namespace Assets.game.models.tasks.behaviours {
    public class StoragesTask : TaskModel {
        public StoragesTask(string id, RawNode descrNode, TaskEvent taskEvent, IUser user) : base(id, descrNode, taskEvent, user) { }

        public override bool Check(ElementBase elementBase) {
            // Null and non-building elements become null through the as cast and are rejected.
            var building = elementBase as BuildingElementBase;

            return building != null && (
                building.BaseElement == "storage_gold" || building.BaseBuildingForIllusion == "storage_gold" ||
                building.BaseElement == "storage_food" || building.BaseBuildingForIllusion == "storage_food"
            );
        }
    }
}
