/*
 * Stores a limited resource's amount, read from the init node's "amount" field and writable
 * afterwards.
 */
using assets.framework.core.repositories;

namespace assets.framework.models.resources.limitedResources {
    public class LimitedResourceModel {
        public LimitedResourceModel(RawNode initNode) {
            Amount = initNode.GetInt("amount");
        }

        public int Amount { get; set; }
    }
}
