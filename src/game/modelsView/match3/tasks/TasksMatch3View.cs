/*
 * Typed collection of match3 task entries, built from the given tasks node by the shared base
 * class.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.tasks
{
    public class TasksMatch3View : ModelsViews<TaskMatch3View>
    {
        public TasksMatch3View(RawNode tasksNode) : base(tasksNode)
        {
        }
    }
}
