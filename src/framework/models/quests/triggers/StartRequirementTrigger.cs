/*
 * Wraps an inner trigger that may run only while a requirement built from the "requirement" node
 * holds. The inner trigger is built and initialized from the "trigger" nodes. Activation checks
 * both that the inner trigger is available and that the requirement passes, then subscribes to its
 * completion and activates it; that completion completes this trigger. Availability checks and
 * deactivation are passed on to the inner trigger.
 */
using assets.framework.models.requirement;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.logger;

namespace Assets.framework.models.quests.triggers
{
    public class StartRequirementTrigger : Trigger
    {
        public StartRequirementTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user) : base(id, descrNode, initNode, triggerEvent, user)
        {
            Requirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement", '/'), _user);

            RawNode triggerDescrNode = descrNode.GetNode("trigger", '/');
            RawNode triggerInitNode = initNode.GetNode("trigger", '/');

            Trigger = (Trigger)FactoryManager.Instance.Build(typeof(Trigger), triggerDescrNode.GetString("type", string.Empty), triggerDescrNode.Key, triggerDescrNode, triggerInitNode, new TriggerEvent(), _user);
            Trigger.Initialization();
        }

        public Trigger Trigger { get; private set; }
        public IRequirement Requirement { get; private set; }

        protected override void InnerAvailable()
        {
            Trigger.Available();
        }

        protected override void Activate()
        {
            if (Trigger.IsAvailable() && Requirement.Check())
            {
                Trigger.Event.Attach(Trigger.TriggerEvent.complete, OnComplete, "*StartRequierementTrigger -> Activate ");
                Trigger.TriggerActivate();
            }
            else
            {
                // Failing either check only clears this trigger's available flag on the model,
                // with no deactivate event.
                Model.Deactivate();
            }
        }

        void OnComplete(CoreParams cp, IModelParams modelParams)
        {
            Trigger trigger = cp.stack.GetSelf<Trigger>();
            trigger.Event.Detach(trigger.TriggerEvent.complete, OnComplete);
            Complete();
        }

        public override bool CheckAvailable()
        {
            return Trigger.CheckAvailable();
        }

        public override void Deactivate()
        {
            // Only the inner trigger is deactivated; this trigger's own model and events are
            // untouched.
            Trigger.Deactivate();
        }
    }
}
