/*
 * A requirement that holds when the construction slot reached by this requirement's path has been
 * bought.
 */
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.framework.models.map {
    public class ConstructionBoughtRequirement : Requirement {
        public ConstructionBoughtRequirement(RawNode rawNode, IUser user) : base(rawNode, user) {
        }

        public override bool Check() {
            // The path must end at a CurrentConstruction, or this cast throws.
            CurrentConstruction currentConstruction = Path.PathResult.GetResult<CurrentConstruction>();
            return currentConstruction.Bought;
        }
    }
}
