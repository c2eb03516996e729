/*
 * Completes a composite trigger as soon as any one inner trigger completes. All children are made
 * available, and every available child is activated with a subscription to its complete event.
 */
using System.Collections.Generic;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.logger;

namespace Assets.framework.models.quests.triggers
{
    public class OrTrigger : CompositeTrigger
    {
        public OrTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user)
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
            // Every child is unsubscribed, not only the sender, so later completions of other
            // children do not complete this trigger again.
            foreach (KeyValuePair<string, Trigger> keyValuePair in Triggers)
            {
                InnerTriggerDetach(keyValuePair.Value);
            }

            // If this trigger is available, Complete also deactivates it through CompositeTrigger,
            // which in turn deactivates the children that are still available.
            Complete();
        }

        protected override void InnerTriggerDetach(Trigger trigger)
        {
            trigger.Event.Detach(trigger.TriggerEvent.complete, OnComplete);
        }
    }
}
