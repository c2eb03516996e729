/*
 * An association whose target is the description's "amount". With the default amount of 0 and the
 * base current value of 0, Check already passes.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;
namespace Assets.framework.models.quests.triggers.associations
{
    public class NumberedAssociation : Association
    {
        public NumberedAssociation(RawNode descrNode, AssociationEvent associationEvent, IUser user)
            : base(descrNode, associationEvent, user)
        {
            Amount = descrNode.GetInt("amount", 0);
        }

        public int Amount { get; private set; }

        public override int TargetValue()
        {
            return Amount;
        }
    }
}
