/*
 * Event payload for a made action, carrying the result that the reward's Award call returned.
 */
using assets.framework.core.events;
using assets.framework.models.rewards.results;

namespace Assets.framework.models.actions
{
	public class ActionParams : IModelParams
	{
		public ActionParams(IRewardResult rewardResult)
		{
			RewardResult = rewardResult;
		}

		public IRewardResult RewardResult { get; private set; }
	}
}
