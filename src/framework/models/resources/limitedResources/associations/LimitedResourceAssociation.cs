/*
 * Quest association tied to a limited resource. The resource is found once through the "path"
 * node. The association completes as soon as Check holds, either during Attach or on a later
 * changed event, and CurrentValue reports the resource's current amount.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.models.paths;
using assets.framework.models.users;
using assets.framework.models.randoms;
using assets.framework.models.resources.limitedResources;

namespace Assets.framework.models.resources.limitedResources.associations
{
    public class LimitedResourceAssociation : NumberedAssociation {
        private readonly LimitedResource _resource;

        public LimitedResourceAssociation(RawNode descrNode, AssociationEvent associationEvent, IUser user) : base(descrNode, associationEvent, user) {
            var randoms = (Randoms) _user.GetChild("randoms");
            Path path = Path.Create(user, descrNode.GetNode("path", '/'), randoms);
            _resource = path.PathResult.GetResult<LimitedResource>();
        }

        /// <summary>
        /// If the condition already holds, Complete runs at once and no handler is attached;
        /// otherwise completion waits for a changed event.
        /// </summary>
        public override void Attach(){
            if(Check()) {
                Complete();
            } else {
                _resource.Event.Attach(_resource.LimitedResourceEvent.changed, OnResourceChanged, "*LimitedResourceAssociation -> Attach");
            }
        }

        public override void Detach(){
            _resource.Event.Detach(_resource.LimitedResourceEvent.changed, OnResourceChanged);
        }

        /// <summary>
        /// The event parameters are ignored; each change just re-runs Check.
        /// </summary>
        private void OnResourceChanged(CoreParams cp, IModelParams param) {
            if(Check()) {
                Complete();
            }
        }

        public override int CurrentValue() {
            return _resource.Amount;
        }
    }
}
