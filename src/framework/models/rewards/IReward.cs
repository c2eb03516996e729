/*
 * Declares a reward with a type string; Award returns an IRewardResult and PinReward returns a
 * Path.
 */
using assets.framework.models.paths;
using assets.framework.models.rewards.results;

namespace assets.framework.models.rewards
{
    public interface IReward
    {
        string Type { get; }

        IRewardResult Award();

        Path PinReward();
    }
}
