/*
 * Base for prices paid in a resource. The cost is an Amount object built by FactoryManager from
 * the "amount" node, which derived prices evaluate with the user's randoms.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.amounts;
using assets.framework.models.prices;
using assets.framework.models.users;

namespace assets.framework.models.resources.resources {
    public abstract class ResourcePrice : Price {
        protected ResourcePrice(RawNode rawNode, IUser user) : base(rawNode, user) {
            Amount = FactoryManager.Instance.Build<Amount>(rawNode.GetNode("amount", '/'));
        }

        public Amount Amount { get; private set; }
    }
}
