/*
 * Runs its inner triggers one at a time, in the order of their keys sorted as strings, and
 * completes after the last one. A queue of pending keys drives it. The head of the queue is the
 * child that is made available and activated, and each completion removes the finished child's Id
 * so the next key becomes the head.
 */
using System.Collections.Generic;
using Assets.framework.models.quests.triggers.associations;
using Assets.framework.models.quests.triggers.counters;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.logger;

namespace Assets.framework.models.quests.triggers
{
    public class ChainTrigger : CompositeTrigger
    {
        /// <summary>
        /// Keys still to run, head first. It is null until the constructor finds the trigger
        /// available or InnerAvailable runs.
        /// </summary>
        protected List<string> Queue;

        public ChainTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user) : base(id, descrNode, initNode, triggerEvent, user)
        {
            // A restored trigger that is already available keeps only its unfinished children, so
            // the chain resumes at the first incomplete key.
            if (IsAvailable())
            {
                Queue = new List<string>();

                foreach (KeyValuePair<string, Trigger> keyValuePair in Triggers)
                {
                    if (!keyValuePair.Value.IsCompleted())
                    {
                        Queue.Add(keyValuePair.Key);
                    }
                }

                // Uses the default string sort, so a key "10" comes before "2".
                Queue.Sort();
            }
        }

        protected override void InnerAvailable()
        {
            Queue = new List<string>();

            foreach (KeyValuePair<string, Trigger> keyValuePair in Triggers)
            {
                Queue.Add(keyValuePair.Key);
            }

            Queue.Sort();

            // Needs at least one inner trigger; with none, Queue[0] throws.
            Triggers[Queue[0]].Available();
        }

        protected override void Activate()
        {
            Triggers[Queue[0]].Event.Attach(Triggers[Queue[0]].TriggerEvent.complete, OnComplete, "*ChainTrigger -> ActivateElement");

            Trigger trigger = Triggers[Queue[0]];
            trigger.TriggerActivate();
        }

        void OnComplete(CoreParams cp, IModelParams modelParams)
        {
            Trigger trigger = cp.stack.GetSelf<Trigger>();

            if (Queue != null)
            {
                // The finishing trigger is the last entry, so the chain is done.
                if (Queue.Count == 1)
                {
                    InnerTriggerDetach(trigger);

                    Complete();
                }
                else
                {
                    InnerTriggerDetach(trigger);

                    Triggers[Queue[0]].Event.Attach(Triggers[Queue[0]].TriggerEvent.complete, OnComplete, "*ChainTrigger -> OnComplete");
                    Triggers[Queue[0]].Available();
                    Triggers[Queue[0]].TriggerActivate();
                }
            }
        }

        protected override void InnerTriggerDetach(Trigger trigger)
        {
            if (Queue.Contains(trigger.Id))
            {
                Queue.Remove(trigger.Id);
            }
        }
    }
}
