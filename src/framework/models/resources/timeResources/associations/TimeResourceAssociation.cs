/*
 * Quest association that completes through a time resource. The resource is resolved once from the
 * "path" node. Attach completes at once when the base Check passes, and otherwise listens for
 * changed events and checks again on each one. CurrentValue is the stored timestamp and
 * TargetValue is the current time, so progress compares the expiry with the clock.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.models.randoms;
using assets.framework.models.time;
using assets.framework.models.users;

namespace Assets.framework.models.resources.timeResources.associations
{
    public class TimeResourceAssociation : Association
    {
        private readonly TimeResource _resource;

        public TimeResourceAssociation(RawNode descrNode, AssociationEvent associationEvent, IUser user) : base(descrNode, associationEvent, user)
        {
            Path path = Path.Create(user, descrNode.GetNode("path"), (Randoms) user.GetChild("randoms"));
            _resource = path.PathResult.GetResult<TimeResource>();
        }

        public override void Attach()
        {
            if (Check())
            {
                Complete();
            }
            else
            {
                // The subscription lasts until Detach, and each change to the resource triggers a
                // new Check.
                _resource.Event.Attach(_resource.ResourceEvent.changed, OnResourceChanged, "*TimeResourceAssociation -> Attach");
            }
        }

        public override void Detach()
        {
            _resource.Event.Detach(_resource.ResourceEvent.changed, OnResourceChanged);
        }

        private void OnResourceChanged(CoreParams cp, IModelParams param)
        {
            if (Check())
            {
                Complete();
            }
        }
        
        public override int CurrentValue()
        {
            return _resource.Amount;
        }

        public override int TargetValue()
        {
            // The target is recomputed on every call, so it moves forward with the clock even when
            // the resource does not change.
            return (int) TimeValue.GetUnixTime();
        }
    }
}
