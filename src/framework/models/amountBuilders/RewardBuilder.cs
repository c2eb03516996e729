/*
 * Grants a reward whose amount is computed at call time, built from the "calculator" and "reward"
 * description nodes.
 */
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.rewards;
using assets.framework.models.users;
using Assets.framework.models.amountBuilders.calculators;

namespace Assets.framework.models.amountBuilders
{
	public class RewardBuilder : ModelBase
	{
		public RewardBuilder(RawNode descrNode, IUser user)
		{
			Calculator = FactoryManager.Instance.Build<AmountCalculator>(descrNode.GetNode("calculator", '/'));
			Reward = FactoryManager.Instance.Build<SetAmountReward>(descrNode.GetNode("reward", '/'), user);
		}

		public SetAmountReward Reward { get; private set; }
		public AmountCalculator Calculator { get; private set; }

		/// <summary>
		/// The amount must be set before Award, because Award uses whatever amount was set last.
		/// </summary>
		public void Award(int amount)
		{
			Reward.SetAmount(Calculator.Number(amount));
			Reward.Award();
		}
	}
}
