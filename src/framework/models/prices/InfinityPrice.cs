/*
 * A price that can never be afforded: its check always fails, IsInfinity reports true, and paying
 * does nothing.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.models.prices {
    public class InfinityPrice : Price {
        public InfinityPrice(RawNode rawNode, IUser user) : base(rawNode, user) {
        }

        public override bool IsInfinity {
            get { return true; }
        }

        public override bool Check() {
            return false;
        }

        public override void Pay() {
        }

    }
}
