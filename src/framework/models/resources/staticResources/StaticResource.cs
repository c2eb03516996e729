/*
 * Resource with a plain stored amount kept in a lazily built StaticResourceModel. Increment and
 * Set refuse to go below zero; otherwise they fire the changed event with the old and new amounts.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace assets.framework.models.resources.staticResources {
    public class StaticResource : LazyModel<StaticResourceModel>, IResource {
        public readonly ResourceEvent ResourceEvent;

        public StaticResource(string id, RawNode descrNode, RawNode initNode, ResourceEvent resourceEvent, IUser user) : base(id, descrNode, initNode, resourceEvent, user) {
            ResourceEvent = resourceEvent;
        }

        public int Amount {
            get { return Model.Amount; }
        }

        public void Increment(int amount) {
            // A change that would go negative is dropped without an event, so amount 3 followed by
            // Increment(-5) leaves 3.
            if(Amount + amount < 0) {
                return;
            }
            int oldAmount = Amount;
            Model.Amount = Model.Amount + amount;
            // The event fires even when the amount is unchanged, as with Increment(0).
            Event.Call(ResourceEvent.changed, this, new ResourcesParams(oldAmount, Amount), _user);
        }

        public void Set(int amount) {
            if(amount < 0) {
                return;
            }
            int oldAmount = Amount;
            Model.Amount = amount;
            Event.Call(ResourceEvent.changed, this, new ResourcesParams(oldAmount, Amount), _user);
        }

        protected override StaticResourceModel Factory() {
            return new StaticResourceModel(_initNode);
        }

        public override void Initialization() {}
    }
}
