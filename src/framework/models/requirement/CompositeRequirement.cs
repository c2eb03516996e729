/*
 * Base for requirements that combine children: it loads the requirements node into a LazyArray
 * that subclasses walk in their Check.
 */
using assets.framework.core.collections;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.models.requirement
{
    public class CompositeRequirement : Requirement
    {
        public LazyArray<Requirement> Requirements;

        public CompositeRequirement(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            Requirements = new LazyArray<Requirement>(rawNode.GetNode("requirements", '/'), user);
        }
    }
}
