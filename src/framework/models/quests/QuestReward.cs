/*
 * Reward that unlocks a quest: it resolves the pinned quest, marks its trigger available and
 * activates it.
 */
using assets.framework.models.paths;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.users;
using assets.framework.core.repositories;

namespace Assets.framework.models.quests
{
	public class QuestReward : Reward
	{
		public QuestReward(RawNode rawNode, IUser user) :
			base(rawNode, user)
		{}

		protected override IRewardResult OnAward()
		{
			var pinReward = PinReward();

			// With nothing pinned, the result carries a null type and no quest changes.
			if (pinReward == null)
			{
				return new RewardResult(null);
			}

			var quest = pinReward.PathResult.GetResult<Quest>();
			quest.Trigger.Available();
			quest.Trigger.TriggerActivate();
			return new RewardResult(Type);
		}
	}
}
