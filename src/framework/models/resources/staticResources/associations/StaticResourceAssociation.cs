/*
 * Quest association that watches one static resource. The constructor resolves the resource from
 * the "path" node once. Attach completes at once if the base Check already passes. Otherwise it
 * subscribes to the resource's changed event and checks again on each change until it completes.
 * CurrentValue exposes the live amount for the numbered comparison in the base class.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.models.randoms;
using assets.framework.models.resources.staticResources;
using assets.framework.models.users;

namespace Assets.framework.models.resources.staticResources.associations
{
    public class StaticResourceAssociation : NumberedAssociation
    {
        private readonly StaticResource _resource;

        public StaticResourceAssociation(RawNode descrNode, AssociationEvent associationEvent, IUser user) : base(descrNode, associationEvent, user)
        {
            Path path = Path.Create(user, descrNode.GetNode("path"), (Randoms) user.GetChild("randoms"));
            // The resource is fixed here, so later changes to the path configuration do not affect
            // an association that already exists.
            _resource = path.PathResult.GetResult<StaticResource>();
        }

        public override void Attach()
        {
            if (Check())
            {
                // Completing straight away skips the subscription, so nothing is left listening
                // for a goal that is already met.
                Complete();
            }
            else
            {
                _resource.Event.Attach(_resource.ResourceEvent.changed, OnResourceChanged, "*StaticResourceAssociation -> Attach");
            }
        }

        public override void Detach()
        {
            // Detach must receive the same handler and category that Attach used, so that the
            // subscription is removed.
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
    }
}
