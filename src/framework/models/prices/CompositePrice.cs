/*
 * A price made of the prices listed under "items". It can be paid only when every part passes its
 * check, and paying pays each part in order.
 */
using assets.framework.core.collections;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.models.prices {
    public class CompositePrice : Price {
        public CompositePrice(RawNode rawNode, IUser user) : base(rawNode, user) {
            Prices = new LazyArray<Price>(rawNode.GetNode("items"), user);
        }

        public LazyArray<Price> Prices { get; private set; }

        public override bool Check() {
            foreach (Price price in Prices) {
                if (!price.Check()) {
                    return false;
                }
            }
            // An empty list has nothing that can fail, so it passes.
            return true;
        }

        public override void Pay() {
            foreach (Price price in Prices) {
                price.Pay();
            }
        }
    }
}
