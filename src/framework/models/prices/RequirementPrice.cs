/*
 * A price that applies only while its requirement holds.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace assets.framework.models.prices {
    public class RequirementPrice : Price {
        public RequirementPrice(RawNode rawNode, IUser user) : base(rawNode, user) {
            Requirement = FactoryManager.Instance.Build<Requirement>(rawNode.GetNode("requirement"), user);
            Price = FactoryManager.Instance.Build<Price>(rawNode.GetNode("price"), user);
        }

        public IRequirement Requirement { get; private set; }
        public IPrice Price { get; private set; }

        public override bool Check() {
            // Passes when the requirement fails, since nothing is owed then, or when the inner
            // price can be paid.
            return !Requirement.Check() || Price.Check();
        }

        public override void Pay() {
            // The requirement is checked again at payment, so whether anything is paid depends on
            // its state at that moment.
            if (Requirement.Check()) { 
                Price.Pay();
            }
        }
    }
}
