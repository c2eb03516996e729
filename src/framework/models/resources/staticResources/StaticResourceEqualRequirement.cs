/*
 * Passes only when a static resource holds exactly the integer read from "amount", so 4 fails a
 * requirement of 5 and so does 6.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace assets.framework.models.resources.staticResources {
	internal class StaticResourceEqualRequirement : ResourceRequirement {
		public StaticResourceEqualRequirement(RawNode rawNode, IUser user): base(rawNode, user) {}

        public override bool Check() {
            StaticResource staticResource = Path.PathResult.GetResult<StaticResource> ();
            return staticResource.Amount == Amount;
        }
	}
}
