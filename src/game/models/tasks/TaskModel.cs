/*
 * Tracks the runtime progress of one task: Amount counts toward the target Value, and changes are
 * announced on the task's TaskEvent categories. The base Check always returns false, so Inc counts
 * nothing unless a subclass overrides Check to accept an element.
 */
using System.Collections.Generic;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements;
using UnityEngine;

namespace Assets.game.models.tasks
{
    public class TaskModel : LazyModel
    {
        private int _amount;

        public int Amount
        {
            get { return _amount; }
            // Amount is clamped to the current Value. Raising Value later through IncValue does
            // not restore any amount that was cut off earlier.
            set { _amount = Mathf.Min(value, Value); }
        }

        public TaskEvent TaskEvent { get; private set; }

        public int Value { get; set; }

        public string ViewId { get; set; }

        public TaskModel(string id, RawNode descrNode, TaskEvent taskEvent, IUser user)
            : base(id, descrNode, new RawNode(), taskEvent, user)
        {
            Id = id;

            TaskEvent = taskEvent;

            Value = descrNode.GetInt("value", 0);
            ViewId = descrNode.GetString("id", string.Empty);
        }

        public virtual bool Check(ElementBase elementBase)
        {
            return false;
        }

        public virtual void Inc(int amount, ElementBase elementBase)
        {
            if (!Check(elementBase))
            {
                return;
            }

            if (elementBase != null)
            {
                elementBase.AddTask(Id, amount);
            }

            var closedAmount = Amount;
            Amount += amount;
            Event.Call(TaskEvent.inc, this, new TaskParam {Amount = Amount}, _user);

            // Compares the unclamped sum with Value. For example, with Value 10 and Amount 8,
            // Inc(5) sets Amount to 10, sends inc with 10, then sends completed because 13 is at
            // least 10.
            if (closedAmount + amount >= Value)
            {
                Event.Call(TaskEvent.completed, this, null, _user);
            }
        }

        public void IncValue(int p)
        {
            Value += p;
            Event.Call(TaskEvent.incValue, this, new TaskParam {Amount = Amount}, _user);
        }

        public virtual string GetSpriteKey()
        {
            return ViewId;
        }

        public bool IsComplete
        {
            get { return Amount >= Value; }
        }

        public virtual int PercentComplete(List<ElementBase> elements)
        {
            // The cast truncates toward zero, so Amount 3 of Value 8 gives 37.5, returned as 37.
            // The elements list is not used here.
            var result = (int) (((float) Amount) / ((float) Value) * 100);
            return result;
        }
    }
}
