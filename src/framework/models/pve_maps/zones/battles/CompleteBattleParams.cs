/*
 * Payload of the battle Completed event. PveBattle fills NewScore with the battle's best score
 * after the update, not the raw result. BalloonRewardResult starts null and is set later through
 * its setter.
 */
using assets.framework.core.events;
using assets.framework.models.rewards.results;
using assets.framework.models.randoms;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class CompleteBattleParams : IModelParams
	{
		public CompleteBattleParams(int oldScore, int newScore, string complexityId, IRewardResult rewardResult, Random random)
		{
			OldScore = oldScore;
			NewScore = newScore;
			ComplexityId = complexityId;
			RewardResult = rewardResult;
			Random = random;
		}

		public int OldScore { get; private set; }
		public int NewScore { get; private set; }
		public string ComplexityId { get; private set; }
		public IRewardResult RewardResult { get; private set; }
		public IRewardResult BalloonRewardResult { get; private set; }
		public Random Random { get; private set; }

		public void SetBalloonRewardResult(IRewardResult rewardResult)
		{
			BalloonRewardResult = rewardResult;
		}
	}
}
