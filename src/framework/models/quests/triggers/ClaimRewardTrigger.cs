/*
 * Wraps one inner trigger, built and initialized from the "trigger" description and init nodes.
 * Its completion is reported as visual progress of this trigger rather than completing this
 * trigger. Making this trigger available makes the inner one available, and activation subscribes
 * to the inner complete event only while the inner trigger is available.
 */
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.quests.triggers
{
    public class ClaimRewardTrigger : Trigger
    {
        public ClaimRewardTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user)
            : base(id, descrNode, initNode, triggerEvent, user)
        {
            RawNode triggerDescrNode = descrNode.GetNode("trigger", '/');
            RawNode triggerInitNode = initNode.GetNode("trigger", '/');

            Trigger = (Trigger)FactoryManager.Instance.Build(typeof(Trigger), triggerDescrNode.GetString("type", string.Empty), triggerDescrNode.Key, triggerDescrNode, triggerInitNode, new TriggerEvent(), _user);
            Trigger.Initialization();
        }

        public Trigger Trigger { get; private set; }

        protected override void InnerAvailable()
        {
            Trigger.Available();
        }

        protected override void Activate()
        {
            if (Trigger.IsAvailable())
            {
                Trigger.Event.Attach(Trigger.TriggerEvent.complete, OnComplete, "*ClaimRewardTrigger -> ActivateElement");
                Trigger.TriggerActivate();
            }
        }

        void OnComplete(CoreParams cp, IModelParams modelParams)
        {
            Trigger trigger = cp.stack.GetSelf<Trigger>();
            // Unsubscribes first, so the inner trigger reports only once; the reward parameters it
            // sent are passed on unchanged.
            trigger.Event.Detach(trigger.TriggerEvent.complete, OnComplete);
            Event.Call(TriggerEvent.visual_progress, this, modelParams, _user);
        }
    }
}
