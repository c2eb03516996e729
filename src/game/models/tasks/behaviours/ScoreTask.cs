/*
 * Tracks a task that moves forward only through Inc and never through element matching, because
 * Check always returns false. Each Inc adds to Amount and raises an inc event carrying the new
 * total. It also raises completed whenever the total reaches Value.
 */
using assets.framework.core.repositories;
using assets.framework.models.users; 
using assets.framework.core.events;
using Assets.game.match3.model.elements;

namespace Assets.game.models.tasks.behaviours {
    public class ScoreTask : TaskModel {
        public ScoreTask(string id, RawNode descrNode, TaskEvent taskEvent, IUser user) : base(id, descrNode, taskEvent, user) { }

        public override bool Check(ElementBase elementBase) {
            return false;
        }

        public override void Inc(int amount, ElementBase elementBase) {
            // dest keeps the old Amount. With Value 100 and Amount 90, Inc(20) raises inc with 110
            // and then completed, and a later Inc(5) raises completed again.
            var dest = Amount;
            Amount += amount;
            Event.Call(TaskEvent.inc, this, new TaskParam() { Amount = Amount }, _user);

            if(dest + amount >= Value)
                Event.Call(TaskEvent.completed, this, null, _user);
        }
    }
}
