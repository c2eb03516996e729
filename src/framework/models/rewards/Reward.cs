/*
 * Base reward. Award runs OnAward and then clears the cached path, so each award resolves its
 * target again. PinReward resolves the path lazily and caches it: it uses the optional "choice"
 * node if present, and the "path" node otherwise. Calls made before Award therefore share the same
 * target as the award itself.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.paths.choices;
using assets.framework.models.randoms;
using assets.framework.models.rewards.results;
using assets.framework.models.users;

namespace assets.framework.models.rewards
{
    public class Reward : IReward
    {
        public string Type { get; private set; }
        protected RawNode _rawNode;
        protected IUser _user;
        protected Path _rewardPath;
        /// <summary>
        /// Set only when the node has a "choice" key, and in that case it is used instead of
        /// "path".
        /// </summary>
        private readonly PathChoice _choice;

        public Reward(RawNode rawNode, IUser user)
        {
            Type = rawNode.GetString("type");
            _rawNode = rawNode;
            if (rawNode.CheckKey("choice"))
            {
                _choice = FactoryManager.Instance.Build<PathChoice>(rawNode.GetNode("choice"), user);
            }
            _user = user;
        }

        public IRewardResult Award()
        {
            var result = OnAward();
            // Clearing after OnAward lets subclasses use the pinned path during the award, and it
            // stops the next award from reusing that path.
            _rewardPath = null;
            return result;
        }

        protected virtual IRewardResult OnAward()
        {
            // The base reward grants nothing and reports a null Type.
            return new RewardResult(null);
        }

        public virtual Path PinReward()
        {
            return RewardPath();
        }
        
        private Path RewardPath()
        {
            if (_rewardPath != null)
            {
                return _rewardPath;
            }
            var randoms = (Randoms)_user.GetChild("randoms");
            // A choice may draw from the randoms, so caching keeps the drawn path stable until the
            // award clears it.
            _rewardPath = _choice != null ? _choice.GetPath(randoms) : Path.Create(_user, _rawNode.GetNode("path"), randoms);
            return _rewardPath;
        }
    }
}
