/*
 * Base for resource rewards. The granted quantity is an Amount built by FactoryManager from the
 * "amount" node and evaluated by subclasses with the user's randoms.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.amounts;
using assets.framework.models.rewards;
using assets.framework.models.users;

namespace assets.framework.models.resources.resources {
    public abstract class ResourceReward : Reward {
        public ResourceReward(RawNode rawNode, IUser user) : base(rawNode, user) {
            Amount = FactoryManager.Instance.Build<Amount>(rawNode.GetNode("amount", '/'));
        }

        public Amount Amount { get; private set; }
    }
}
