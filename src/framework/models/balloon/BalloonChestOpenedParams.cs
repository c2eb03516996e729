/*
 * Event payload that carries the island whose chest was opened and the result of the reward that
 * was granted.
 */
using assets.framework.core.events;
using assets.framework.models.rewards.results;
using Assets.framework.models.balloon.islands;

namespace Assets.framework.models.balloon {
	public class BalloonChestOpenedParams : IModelParams {
		public BalloonChestOpenedParams(BalloonIsland island, IRewardResult rewardResult) {
			BalloonIsland = island;
			RewardResult = rewardResult;
		}

		public BalloonIsland BalloonIsland { get; private set; }
		public IRewardResult RewardResult { get; private set; }
	}
}
