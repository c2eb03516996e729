/*
 * Task is the static description of a goal, read from a raw node, and CreateModel turns it into a
 * live TaskModel for a user. The factory chooses the concrete TaskModel subclass from the node's
 * "type" string. Each created model gets its own new TaskEvent instance. TaskEvent names the event
 * categories a model raises, and TaskParam carries the current Amount with those events.
 */
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.modelsView;

namespace Assets.game.models.tasks
{
    public class Task : ModelView
    {
        public string ViewId { get; private set; }
        public string ElementVewId { get; private set; }
        public int Value { get; private set; }

        private readonly RawNode _descrNode;

        public Task(RawNode descrNode)
            : base(descrNode)
        {
            // The node is kept so that CreateModel can later pass the full description to the
            // model.
            _descrNode = descrNode;

            ViewId = descrNode.GetString("id", string.Empty);
            ElementVewId = descrNode.GetString("element", string.Empty);
            Value = descrNode.GetInt("value", 0);
        }

        public TaskModel CreateModel(IUser user)
        {
            var model = (TaskModel)FactoryManager.Instance.Build(typeof(TaskModel),
                _descrNode.GetString("type", string.Empty), Id, _descrNode, new TaskEvent(), user);

            return model;
        }
    }

    public class TaskEvent : IModelEvent
    {
        public readonly EventCategory inc = new EventCategory("TaskEvent_inc");
        public readonly EventCategory completed = new EventCategory("TaskEvent_completed");
        public readonly EventCategory failed = new EventCategory("TaskEvent_failed");
        public readonly EventCategory incValue = new EventCategory("TaskEvent_incValue");
    }

    public class TaskParam : IModelParams
    {
        public TaskParam()
        {
        }

        public int Amount { get; set; }
    }
}
