/*
 * Base for rewards that wrap one inner reward built from the "reward" node. Pinning goes to the
 * inner reward, so the pinned path is cached there, not on the wrapper.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.users;

namespace assets.framework.models.rewards
{
    public abstract class WrappedReward : Reward
    {
        public IReward InnerReward { get; private set; }
        
        protected WrappedReward(RawNode rawNode, IUser user) : base(rawNode, user)
        {
            InnerReward = FactoryManager.Instance.Build<Reward>(rawNode.GetNode("reward"), user);
        }

        public override Path PinReward()
        {
            return InnerReward.PinReward(); 
        }
    }
}
