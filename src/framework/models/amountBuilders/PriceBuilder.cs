/*
 * Charges a price whose amount is computed at call time. The "calculator" node builds the
 * calculator and the "price" node builds the set-amount price.
 */
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.prices;
using assets.framework.models.users;
using Assets.framework.models.amountBuilders.calculators;

namespace Assets.framework.models.amountBuilders
{
	public class PriceBuilder : ModelBase
	{
		public PriceBuilder(RawNode descrNode, IUser user)
		{
			Calculator = FactoryManager.Instance.Build<AmountCalculator>(descrNode.GetNode("calculator", '/'));
			Price = FactoryManager.Instance.Build<SetAmountPrice>(descrNode.GetNode("price", '/'), user);
		}

		public SetAmountPrice Price { get; private set; }
		public AmountCalculator Calculator { get; private set; }

		/// <summary>
		/// Overwrites Price.Amount before paying; Check does the same, so after either call the
		/// price keeps the last computed amount.
		/// </summary>
		public void Pay(int amount)
		{
			Price.Amount = Calculator.Number(amount);
			Price.Pay();
		}

		public bool Check(int amount)
		{
			Price.Amount = Calculator.Number(amount);
			return Price.Check();
		}
	}
}
