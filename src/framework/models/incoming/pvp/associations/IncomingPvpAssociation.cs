/*
 * Completes at once when the user has any incoming PvP records. The count is taken once, in the
 * constructor, so records that arrive later do not change it.
 */
using Assets.framework.models.incoming.pvp;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.incoming.pvp.associations
{
    public class IncomingPvpAssociation : Association
    {
        private int _incomingPvpCount;
        public IncomingPvpAssociation(RawNode descrNode, AssociationEvent associationEvent, IUser user) : base(descrNode, associationEvent, user)
        {
            _incomingPvpCount = ((IncomingPvp)user.GetChild("pvp_incoming")).Items.Count();
        }

        public override void Attach()
        {
            if (_incomingPvpCount > 0)
            {
                Complete();
            }
        }
    }
}
