/*
 * Payload of the completed event; it is filled once in the constructor and read-only afterwards.
 */
using System.Collections.Generic;
using assets.framework.models.randoms;
using assets.framework.core.events;

namespace Assets.framework.models.pvp_maps.modelEvent.modelParams
{
	public class PvpBattleCompleteParams : IModelParams
	{
		public PvpBattleCompleteParams(string replay,
		                               Dictionary<string, object> replayNode,
		                               Dictionary<string, float> rewardsPercentage,
		                               string opponentId,
		                               int starsAmount,
		                               Random random, 
		                               int fuuuFactor)
		{
			Replay = replay;
			ReplayNode = replayNode;
			// RewardsPercentage maps each looted resource id to its whole percent crushed.
			// ReplayNode holds the raw star count and the crushed percent.
			RewardsPercentage = rewardsPercentage;
			OpponentId = opponentId;
			// StarsAmount is stars scaled to 0–100, so 2 stars give 66. FuuuFactor is passed
			// through as given and is 0 when the battle ends through Fail.
			StarsAmount = starsAmount;
			Random = random;
			FuuuFactor = fuuuFactor;
		}

		public string Replay { get; private set; }

		public Dictionary<string, object> ReplayNode { get; private set; }

		public Dictionary<string, float> RewardsPercentage { get; private set; }

		public string OpponentId { get; private set; }
		public int StarsAmount { get; private set; }
		public int FuuuFactor { get; private set; }
		public Random Random { get; private set; }
	}
}
