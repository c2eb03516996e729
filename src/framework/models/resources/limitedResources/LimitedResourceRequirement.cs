/*
 * Passes when a limited resource holds at least the fixed integer that ResourceRequirement reads
 * from "amount".
 */
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.paths;
using assets.framework.models.users;

namespace assets.framework.models.resources.limitedResources {
	public class LimitedResourceRequirement : ResourceRequirement {

		public LimitedResourceRequirement(RawNode rawNode, IUser user): base(rawNode, user) {}

        public override bool Check() {
            LimitedResource limitedResource = Path.PathResult.GetResult<LimitedResource> ();
            // Equality passes, so an amount of 5 meets a requirement of 5.
            return limitedResource.Amount >= Amount;
        }
	}
}
