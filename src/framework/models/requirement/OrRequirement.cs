/*
 * Passes as soon as one child requirement passes, checking in order and stopping early; with no
 * children it returns false.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.models.requirement
{
    public class OrRequirement : CompositeRequirement
    {

        public OrRequirement(RawNode rawNode, IUser user)
            : base(rawNode, user)
        {
        }

        public override bool Check()
        {
            foreach (var requirement in Requirements)
            {
                if (requirement.Check()) return true;
            }
            return false;
        }
    }
}
