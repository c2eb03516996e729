/*
 * Counts only building elements whose BaseElement equals the "base_building" value from the task's
 * description.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements.behaviours.building;

namespace Assets.game.models.tasks.behaviours
{
    public class BaseBuildingsTask : TaskModel
    {
        public string BaseBuilding { get; private set; }

        public BaseBuildingsTask(string id, RawNode descrNode, TaskEvent taskEvent, IUser user)
            : base(id, descrNode, taskEvent, user)
        {
            BaseBuilding = descrNode.GetString("base_building", string.Empty);
        }

        public override bool Check(match3.model.elements.ElementBase elementBase)
        {
            // Any element that is not a BuildingElementBase, including null, fails the cast and is
            // not counted.
            var b = elementBase as BuildingElementBase;
            return b != null && b.BaseElement == BaseBuilding;
        }
    }
}
