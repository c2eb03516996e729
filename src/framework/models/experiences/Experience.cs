/*
 * Experience tracking for a user. Experience wraps a lazily built ExperienceModel holding the
 * amount, with a level function and reward built from the description's "function" and "reward"
 * nodes at construction. Change updates the amount and raises changed; when the level computed by
 * the function rises, it also awards the reward and raises levelUp. TableExperience is a
 * table-driven level function. The requirement and reward classes resolve an Experience by path to
 * check or change it, and Experiences creates Experience models lazily by key.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.resources.resources;
using assets.framework.models.rewards;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.framework.models.experiences
{
	public class Experience : LazyModel<ExperienceModel>
	{
		#region Constructors

		public Experience(string id, RawNode descrNode, RawNode initNode, ExperienceEvent experienceEvent, IUser user)
			: base(id, descrNode, initNode, experienceEvent, user)
		{
			ExperienceEvent = experienceEvent;
			
			ExperienceFunction = FactoryManager.Instance.Build <ExperienceFunction> ( descrNode.GetNode ( "function", '/' ) );

			Reward = FactoryManager.Instance.Build<Reward> ( descrNode.GetNode ( "reward", '/' ), user );
		}

		#endregion

		public ExperienceEvent ExperienceEvent { get; private set; }

		public ExperienceFunction ExperienceFunction { get; private set; }
		
		public IReward Reward { get; private set; }

		public int Amount
		{
			get { return Model.Amount; }
		}

		public void Change ( int amount )
		{
			// The old amount is captured before the change so both levels can be computed
			// afterward.
			int oldAmount = Model.Amount;
			
			// Throws if the result would go below zero; in that case no event is raised and
			// nothing is awarded.
			Model.Change ( amount );
			
			// Changed is raised even for a zero change, carrying the delta and the new total.
			Event.Call ( this.ExperienceEvent.changed, this, new ResourcesParams ( amount, Model.Amount ), _user );

			int newLevel = ExperienceFunction.Level ( Model.Amount );
			int oldLevel = ExperienceFunction.Level ( oldAmount );

			// The reward is awarded once however many levels are gained. With table levels 0, 100
			// and 250, going from 90 to 290 moves level 0 to 2 but awards a single time, and
			// levelUp carries both levels.
			if ( newLevel > oldLevel )
			{
				Reward.Award();
				
				Event.Call ( this.ExperienceEvent.levelUp, this, new ResourcesParams ( oldLevel, newLevel ), _user );
			}
		}

		public bool Check ( int amount )
		{
			return Model.Amount >= amount;
		}

		protected override ExperienceModel Factory ()
		{
			return new ExperienceModel ( _initNode );
		}

		public override void Initialization ()
		{
		}
	}
	
	public class ExperienceEvent : ResourceEvent
	{	
		public readonly EventCategory levelUp = new EventCategory ( "experience_event_level_up");
		
	}

	/// <summary>
	/// Base level function whose two methods throw unless a subclass such as TableExperience
	/// overrides them.
	/// </summary>
	public class ExperienceFunction
	{
		public ExperienceFunction ()
		{
		}

		public virtual int Level ( int experience )
		{
			throw new System.Exception ();
		}

		public virtual int Experience ( int level )
		{
			throw new System.Exception ();
		}
	}

	public class ExperienceModel
	{
		#region Constructors

		public ExperienceModel ( RawNode initNode )
		{
			Amount = initNode.GetInt ( "amount" );
		}

		#endregion

		#region Properties

		public int Amount { get; private set; }

		#endregion

		#region Public methods

		public void Change ( int amount )
        {
            // A zero change returns early, and a change that would make the amount negative throws
            // before anything is modified, so the amount never goes below zero.
            if ( amount == 0 )
            {
                return;
            }

			if (Amount + amount < 0)
			{
				throw new System.Exception("Значение опыта не может быть меньше нуля");
			}
			
			Amount += amount;
        }

		#endregion
	}
	public class ExperienceRequirement : ResourceRequirement
    {
		public ExperienceRequirement(RawNode rawNode, IUser user)
			: base(rawNode, user)
		{
		}

		public override bool Check()
        {
			// The experience is resolved from the inherited Path on every check, and Amount is the
			// inherited required amount.
			Experience experience = Path.PathResult.GetResult<Experience>();

			return experience.Amount >= Amount;
        }
    }
	
	public class ExperienceReward : ResourceReward
    {
        public ExperienceReward(RawNode rawNode, IUser user)
			: base ( rawNode, user )
        {
        }

        protected override assets.framework.models.rewards.results.IRewardResult OnAward ()
        {
			var randoms = _user.GetChild ( "randoms" ) as assets.framework.models.randoms.Randoms;

	        Path path = PinReward();

	        // When PinReward yields no path, a result with a null type is returned and no
	        // experience changes.
	        if ( path == null )
	        {
		        return new assets.framework.models.rewards.results.RewardResult(null);
	        }

			Experience experience = path.PathResult.GetResult<Experience>();
	        // The amount is drawn once from the user's randoms, and the same value is both applied
	        // and reported.
	        int changeAmount = Amount.Number ( randoms );
			
			experience.Change ( changeAmount );
			
			return new ExperienceRewardResult ( Type, experience, changeAmount );
        }
    }
	
	public class ExperienceRewardResult : assets.framework.models.rewards.results.RewardResult
    {
		public ExperienceRewardResult(string type, Experience experience, int amount)
            : base(type)
        {
            Experience = experience;

            Amount = amount;
        }

        public Experience Experience { get; private set; }

        public int Amount { get; private set; }
    }
	
	public class ExperienceSetAmountReward : assets.framework.models.rewards.SetAmountReward
    {
        public ExperienceSetAmountReward(RawNode rawNode, IUser user)
            : base(rawNode, user)
        {
        }

        protected override assets.framework.models.rewards.results.IRewardResult OnAward()
        {
            Path path = PinReward();
			if ( path == null )
			{
				return new assets.framework.models.rewards.results.RewardResult(null);
			}

            Experience experience = path.PathResult.GetResult<Experience>();

            // GetAmount supplies the amount set beforehand, for example by a converter's
            // SetAmount, and is read again for the result.
            experience.Change(GetAmount());

            return new ExperienceRewardResult(Type, experience, GetAmount());
        }

        public Experience resource()
        {
            Path path = PinReward();

            return path.PathResult.GetResult<Experience>();
        }

    }
	public class Experiences : LazyModels<Experience>
    {
        #region Constructors

		public Experiences(string key, RawNode descrNode, RawNode initNode, ExperienceEvent experienceEvent, IUser user)
            : base(key, descrNode, initNode, experienceEvent, user)
        {
        }

        #endregion

        #region LazyModels methods implementation

        public override Experience PublicFactory(string key, RawNode descrNode, RawNode initNode,
			IModelEvent modelEvent, IUser user)
        {
			return new Experience ( key, descrNode, initNode, (ExperienceEvent) modelEvent, user );
        }

        #endregion
    }
	
	
	public class TableExperience : ExperienceFunction
    {
        #region Fields

        /// <summary>
        /// Experience thresholds by level index, expected in ascending order for the binary search
        /// in Level.
        /// </summary>
        private readonly int[] _levels;

        #endregion

        #region Constructors

        public TableExperience ( RawNode rawNode )
        {
            _levels = rawNode.GetIntArray("levels");
        }

        public TableExperience(RawNode rawNode, string levelNode)
        {
            _levels = rawNode.GetIntArray(levelNode);
        }

        #endregion

        #region Properties

        public int MaxLevel
        {
            get
            {
                return UniLinq.Enumerable.Count(_levels);
            }
        }

        #endregion

        #region Public methods

        public override int Experience(int level)
        {
            // Levels at or below 0 need no experience, and levels past the table return its last
            // threshold; otherwise the threshold is read at that index.
            if (level <= 0)
            {
                return 0;
            }

            if (level >= UniLinq.Enumerable.Count(_levels))
            {
                return _levels[UniLinq.Enumerable.Count(_levels) - 1];
            }

            return _levels[level];
        }

        public override int Level(int experience)
        {
            // Binary search for the highest index whose threshold is at most the experience, with
            // index 0 as the floor. For thresholds 0, 100, 250 and 500 with 300 experience, middle
            // 2 moves left to 2, middle 3 moves right to 3, and 2 is returned. An empty table
            // returns 0.
            var left = 0;
            var right = UniLinq.Enumerable.Count(_levels);

            while ( right - left > 1 )
            {
                var middle = ( left + right ) >> 1;

                if ( _levels[middle] > experience )
                {
                    right = middle;
                } else
                {
                    left = middle;
                }
            }

            return left;
        }

        #endregion
    }
}
