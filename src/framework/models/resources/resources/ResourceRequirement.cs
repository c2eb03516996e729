/*
 * Base for resource requirements, reading a plain integer threshold from "amount" instead of an
 * Amount object.
 */
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace assets.framework.models.resources.resources {
    public abstract class ResourceRequirement : Requirement {
        protected ResourceRequirement(RawNode rawNode, IUser user) : base(rawNode, user) {
            Amount = rawNode.GetInt("amount");
        }

        public int Amount { get; private set; }
    }
}
