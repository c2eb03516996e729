/*
 * Counts any element whose cell the element's own map reports as a building.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements;

namespace Assets.game.models.tasks.behaviours
{
    public class BuildingsTask : TaskModel
    {
        public BuildingsTask(string id, RawNode descrNode, TaskEvent taskEvent, IUser user)
            : base(id, descrNode, taskEvent, user)
        {
        }

        public override bool Check(ElementBase elementBase)
        {
            // A null element is rejected before the map is read.
            return elementBase != null && elementBase.Map.IsBuilding(elementBase.Cell);
        }
    }
}
