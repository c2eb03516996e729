/*
 * Base for the conditions a trigger waits on. Subclasses hook in through Attach and Detach,
 * compare CurrentValue with TargetValue through Check, and call Complete to raise the completed
 * event for the owning trigger.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.quests.triggers.associations
{
    public class Association : ModelBase
    {
        protected readonly RawNode _descrNode;
        protected readonly IUser _user;

        public Association(RawNode descrNode, AssociationEvent associationEvent, IUser user)
        {
            AssociationEvent = associationEvent;
            _descrNode = descrNode;
            _user = user;
        }

        public AssociationEvent AssociationEvent { get; private set; }

        public virtual void Attach()
        {
        }

        public virtual void Detach()
        {
        }

        protected bool Check()
        {
            // With the base values 0 and 1 this is false; subclasses override one or both values.
            return CurrentValue() >= TargetValue();
        }

        public virtual int CurrentValue()
        {
            return 0;
        }

        public virtual int TargetValue()
        {
            return 1;
        }

        protected void Complete()
        {
            Event.Call(AssociationEvent.completed, this, modelParams: null, user: _user);
        }
    }
}
