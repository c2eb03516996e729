/*
 * Holds a collection of Task descriptions, built from a raw node entirely by the ModelsViews base.
 */
using assets.framework.core.repositories;
using Assets.game.modelsView;

namespace Assets.game.models.tasks
{
    public class Tasks : ModelsViews<Task>
    {
        public Tasks(RawNode descrNode) : base(descrNode)
        {
        }
    }
}
