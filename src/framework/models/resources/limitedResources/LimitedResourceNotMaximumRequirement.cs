/*
 * Passes while a limited resource's amount is still below its cap, where the cap is Maximum plus
 * Boost.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.paths;
using assets.framework.models.resources.resources;

namespace assets.framework.models.resources.limitedResources
{
    public class LimitedResourceNotMaximumRequirement : ResourceRequirement {

		public LimitedResourceNotMaximumRequirement(RawNode rawNode, IUser user): base(rawNode, user) {}

        public override bool Check() {
            LimitedResource limitedResource = Path.PathResult.GetResult<LimitedResource> ();
            // With Maximum 10 and Boost 2 the cap is 12, so an amount of 11 passes and an amount
            // of 12 fails.
            return limitedResource.Amount < limitedResource.Maximum + limitedResource.Boost;
        }
	}
}
