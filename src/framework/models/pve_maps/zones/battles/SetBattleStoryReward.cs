/*
 * Reward that moves the battle at the pinned path to the start of complexity option "option".
 * Example: range [3,5] sets Attempts to 3, so the next Start uses 4. With no path it does nothing.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.users;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class SetBattleStoryReward : Reward
	{
		private readonly string _battleComplexityOptionId;

		public SetBattleStoryReward(RawNode rawNode, IUser user)
			: base(rawNode, user)
		{
			_battleComplexityOptionId = rawNode.GetString("option", string.Empty);
		}

		protected override IRewardResult OnAward()
		{
			var path = PinReward();
			if (path == null)
			{
				return new RewardResult(null);
			}
			var battle = path.PathResult.GetResult<PveBattle>();
			battle.SetAttemptsByStory(_battleComplexityOptionId);
			return new RewardResult(null);
		}
	}
}
