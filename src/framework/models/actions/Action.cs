/*
 * Models a purchasable action whose price, requirement and reward are built by the factory manager
 * during Initialization from the "price", "requirement" and "reward" child nodes of the
 * description. Make pays the price, awards the reward, and then raises the made event with the
 * reward result for subscribers such as ActionCounter.
 */
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.prices;
using assets.framework.models.requirement;
using assets.framework.models.rewards;
using assets.framework.models.users;

namespace Assets.framework.models.actions
{
	public class Action : LazyModel
	{
		public readonly ActionEvent ActionEvent;

		public Action(string id, RawNode descrNode, RawNode initNode, ActionEvent actionEvent, IUser user) : base(id, descrNode, initNode, actionEvent, user)
		{
			ActionEvent = actionEvent;
		}

		/// <summary>
		/// These stay null until Initialization has run, so calling Make before then throws
		/// NullReferenceException.
		/// </summary>
		public IPrice Price { get; private set; }
		public IRequirement Requirement { get; private set; }
		public IReward Reward { get; private set; }

		public void Make()
		{
			// Paying comes first, so if Pay throws, nothing is awarded and no event is raised.
			Price.Pay();
			var result = Reward.Award();
			Event.Call(ActionEvent.made, this, new ActionParams(result), _user);
		}

		public override void Initialization()
		{
			Price = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("price", '/'), _user);
			Requirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement", '/'), _user);
			Reward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("reward", '/'), _user);
		}
	}
}
