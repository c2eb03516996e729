/*
 * Completes a composite trigger once every inner trigger has completed. Making it available makes
 * all children available, and activation subscribes to the complete event of each available child
 * and then activates it. Each child completion does one of two things. If all the other children
 * are already completed, it completes this trigger; otherwise it only unsubscribes from that
 * child.
 */
using System.Collections.Generic;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.logger;

namespace Assets.framework.models.quests.triggers
{
    public class AndTrigger : CompositeTrigger
    {
        public AndTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user)
            : base(id, descrNode, initNode, triggerEvent, user)
        {
        }

        protected override void InnerAvailable()
        {
            foreach (KeyValuePair<string, Trigger> keyValuePair in Triggers)
            {
                keyValuePair.Value.Available();
            }
        }

        protected override void Activate()
        {
            foreach (KeyValuePair<string, Trigger> keyValuePair in Triggers)
            {
                if (keyValuePair.Value.IsAvailable())
                {
                    keyValuePair.Value.Event.Attach(keyValuePair.Value.TriggerEvent.complete, OnComplete, "*AndTrigger -> ActivateElement");
                    keyValuePair.Value.TriggerActivate();
                }
            }
        }

        void OnComplete(CoreParams cp, IModelParams modelParams)
        {
            // The sender is read from the event stack, because the same handler serves every
            // child.
            Trigger trigger = cp.stack.GetSelf<Trigger>();

            if (IsCompleteExcept(trigger))
            {
                // A completed child has already been marked unavailable by its own Complete, so in
                // the usual case it is unsubscribed here before the composite completes.
                if (!trigger.IsAvailable())
                {
                    InnerTriggerDetach(trigger);
                }

                Complete();
            }
            else
            {
                InnerTriggerDetach(trigger);
            }
        }

        /// <summary>
        /// The sender is skipped, so the result does not depend on its own completed flag. Example:
        /// children A, B and C, with B and C completed. When A fires, both others pass, so this
        /// returns true.
        /// </summary>
        bool IsCompleteExcept(Trigger trigger)
        {
            foreach (KeyValuePair<string, Trigger> keyValuePair in Triggers)
            {
                if (keyValuePair.Value != trigger && !keyValuePair.Value.IsCompleted())
                {
                    return false;
                }
            }

            return true;
        }

        protected override void InnerTriggerDetach(Trigger trigger)
        {
            trigger.Event.Detach(trigger.TriggerEvent.complete, OnComplete);
        }
    }
}
