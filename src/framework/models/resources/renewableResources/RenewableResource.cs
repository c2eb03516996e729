/*
 * Resource that refills over time. Its settings come from the description node, and the stored
 * amount and clock live in a lazily built RenewableResourceModel. Every read of Amount first lets
 * the model add the recovery earned since the last update. Changes go through Increment or Set,
 * and each fires the changed event with the old and new amounts.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.time;
using assets.framework.models.users;

namespace assets.framework.models.resources.renewableResources {
    public class RenewableResource : LazyModel<RenewableResourceModel>, IResource {
        public RenewableResource(string id, RawNode descrNode, RawNode initNode, ResourceEvent resourceEvent, IUser user) : base(id, descrNode, initNode, resourceEvent, user) {
            RecoveryTime = descrNode.GetInt("recovery_time");
            RenewableMaximum = descrNode.GetInt("renewable_maximum");
            RecoveryStep = descrNode.GetInt("recovery_step");
            Maximum = descrNode.GetInt("maximum");
            ResourceEvent = resourceEvent;
        }

        public int RecoveryTime { get; private set; }
        public int RenewableMaximum { get; private set; }
        public int RecoveryStep { get; private set; }
        public int Maximum { get; private set; }
        public ResourceEvent ResourceEvent { get; private set; }

        public int Amount {
            // Reading Amount has side effects: it updates the model's stored amount and its
            // last-update time.
            get { return Model.GetAmount(RenewableMaximum, Maximum, RecoveryTime, RecoveryStep); }
        }

        public double LastUpdateTime {
            get { return Model.LastUpdateTime; }
        }

        public void Increment(int amount) {
            int oldAmount = Amount;
            // A result below zero makes Model.Set throw, so callers must not decrement past the
            // current amount.
            Model.Set(oldAmount + amount, Maximum, RenewableMaximum);
            Event.Call(ResourceEvent.changed, this, new ResourcesParams(oldAmount, Amount), _user);
        }

        public void Set(int amount) {
            int oldAmount = Amount;
            // Negative targets are ignored silently, with no event.
            if(amount < 0) {
                return;
            }
            Model.Set(amount, Maximum, RenewableMaximum);
            Event.Call(ResourceEvent.changed, this, new ResourcesParams(oldAmount, Amount), _user);
        }

        public int GetAmountByTime(int sec) {
            // Gives the recovery earned in sec seconds alone, capped at RenewableMaximum. For
            // example, 250 s with RecoveryTime 60 and RecoveryStep 2 gives 4 × 2 = 8.
            int amount = ((int)(sec / RecoveryTime)) * RecoveryStep;
            if(amount > RenewableMaximum) {
                amount = RenewableMaximum;
            }
            return amount;
        }

        protected override RenewableResourceModel Factory() {
            return new RenewableResourceModel(_initNode);
        }

        public override void Initialization() {}
    }
}
