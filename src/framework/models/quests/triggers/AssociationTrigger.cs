/*
 * Completes when an association built from the description's "association" node reports
 * completion. Initialization builds the association after the base reward and price. Activation
 * subscribes to its completed event and then attaches it, and that completion unsubscribes and
 * detaches before completing the trigger.
 */
using Assets.framework.models.quests.triggers.associations;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.logger;

namespace Assets.framework.models.quests.triggers
{
    public class AssociationTrigger : Trigger
    {
        public AssociationTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user)
            : base(id, descrNode, initNode, triggerEvent, user)
        {
        }

        public Association Association { get; private set; }

        public override void Initialization()
        {
            base.Initialization();

            // Initialization must run before Activate or Deactivate, because both use Association
            // directly.
            Association =
                (Association)
                FactoryManager.Instance.Build(typeof (Association),
                    _descrNode.GetNode("association", '/').GetString("type", string.Empty), _descrNode.GetNode("association", '/'),
                    new AssociationEvent(),
                    _user);
        }

        protected override void Activate()
        {
            Association.Event.Attach(Association.AssociationEvent.completed, OnAssociationComplete,
                "*AssociationTrigger -> ActivateElement");
            Association.Attach();
        }

        /// <summary>
        /// Only detaches the association: the model's available flag is left as it is, and no
        /// deactivate event is raised.
        /// </summary>
        public override void Deactivate()
        {
            AssociationDeactivate();
        }

        void AssociationDeactivate()
        {
            Association.Event.Detach(Association.AssociationEvent.completed, OnAssociationComplete);
            Association.Detach();
        }

        void OnAssociationComplete(CoreParams cp, IModelParams modelParams)
        {
            GameLogger.Log("Association complete");
            // Detaching first stops further completed events from reaching this trigger during and
            // after Complete.
            AssociationDeactivate();
            Complete();
        }
    }
}
