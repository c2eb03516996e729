/*
 * Requirement that passes while the expiring resource at its path is below its maximum, so it can
 * still take more; reading the amount may apply a period reset first.
 */
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace Assets.framework.models.resources.expiringResources
{
    public class ExpiringResourceRequirement : ResourceRequirement
    {
        public ExpiringResourceRequirement(RawNode rawNode, IUser user)
            : base(rawNode, user)
        {
        }

        public override bool Check()
        {
            var resource = Path.PathResult.GetResult<ExpiringResource>();
            return resource.Amount < resource.Maximum;
        }
    }
}
