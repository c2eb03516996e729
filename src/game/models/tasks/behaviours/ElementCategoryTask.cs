/*
 * Counts elements whose Id contains the "category_key" string from the task's description.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements;

namespace Assets.game.models.tasks.behaviours
{
    public class ElementCategoryTask : TaskModel
    {
        public string CategoryKey { get; private set; }

        public ElementCategoryTask(string id, RawNode descrNode, TaskEvent taskEvent, IUser user)
            : base(id, descrNode, taskEvent, user)
        {
            CategoryKey = descrNode.GetString("category_key", string.Empty);
        }

        public override bool Check(ElementBase elementBase)
        {
            // Matching is by substring, so the key can appear anywhere inside the element Id. A
            // null element is rejected first.
            return elementBase != null && elementBase.Id.Contains(CategoryKey);
        }
    }
}
