/*
 * Describes one building level built lazily from its description node. Initialization registers a
 * PriceBuilder child and builds the price, instant price, reward, requirement, build time and the
 * storage and defence effects through FactoryManager for the owning user. These properties stay
 * unset until Initialization runs. PriceBuilder is read back from the child list on each access
 * rather than kept in a field.
 */
using UniLinq;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.buildings.levels;
using Assets.framework.models.converters;
using assets.framework.models.prices;
using assets.framework.models.requirement;
using assets.framework.models.rewards;
using assets.framework.models.users;

namespace assets.framework.models.buildings.levels
{
	public class Level : LazyModel
	{
        public readonly LevelEvent LevelEvent;

        #region Constructors

		public Level(string id, RawNode descrNode, RawNode initNode, LevelEvent levelEvent, IUser user)
			: base(id, descrNode, initNode, levelEvent, user)
        {
            LevelEvent = levelEvent;
		}

        #endregion

        #region Properties

	    public PriceBuilder PriceBuilder
	    {
            get { return (PriceBuilder)GetChild("price_builder"); }
	    }

	    public IPrice Price { get; private set; }
        public IPrice PriceInstant { get; private set; }
		
		public IReward Reward { get; private set; }
        public IRequirement Requirement { get; private set; }

        public int BuildTime { get; private set; }

	    public IPrice StorageEffectPrice { get; private set; }
        public IReward StorageEffectReward { get; private set; }

        public IPrice DefenceEffectPrice { get; private set; }
        public IReward DefenceEffectReward { get; private set; }

        #endregion

		public override void Initialization ()
		{
			// Registered under the "price_builder" key so the PriceBuilder property can fetch it
			// by that key.
			AddChild("price_builder", new PriceBuilder(_descrNode.GetNode("price_builder"), _user), true);

            Price = FactoryManager.Instance.Build<Price>(_descrNode.GetNode ( "price", '/' ), _user);
			PriceInstant = FactoryManager.Instance.Build<Price>(_descrNode.GetNode ( "price_instant", '/' ), _user);

            Reward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("reward", '/'), _user);

            Requirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement", '/'), _user);

            // Read as a plain integer from "build_time"; no conversion to a time unit is done
            // here.
            BuildTime = _descrNode.GetInt("build_time");

            // The storage effect's price and reward are both built from the same "storage_effect"
            // node, one as a Price and one as a Reward; the defence effect below follows the same
            // pattern.
            StorageEffectPrice = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("storage_effect", '/'), _user);
            StorageEffectReward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("storage_effect", '/'), _user);

            DefenceEffectPrice = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("defence_effect", '/'), _user);
            DefenceEffectReward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("defence_effect", '/'), _user);
		}
	}
}
