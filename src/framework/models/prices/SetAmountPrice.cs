/*
 * A price with a settable Amount that starts at 0 and is not read from the node. Its check and
 * payment are those of the base Price.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.models.prices {
    public class SetAmountPrice : Price {
        public SetAmountPrice(RawNode rawNode, IUser user) : base(rawNode, user) {
        }

        public int Amount { get; set; }
    }
}
