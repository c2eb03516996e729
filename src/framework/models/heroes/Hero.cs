/*
 * Models a hero whose state comes from the init node: a level id string, bought and hired flags,
 * and the upgrade and cooldown start times. The hero's costs and durations are looked up on a
 * "levels" child built from the description node. Buy, Upgrade, Hire and the two skip actions each
 * pay a price, change state and raise the matching HeroEvent category with empty HeroParams. The
 * file also holds a requirement that passes once a hero is bought, and a reward that marks a hero
 * bought without charging for it.
 */
using System;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.models.users;
using assets.framework.models.prices;
using assets.framework.models.requirement;
using assets.framework.models.time;
using Assets.framework.models.heroes.levels;

#region

#endregion

namespace Assets.framework.models.heroes
{
    #region

    #endregion
    public class Hero : LazyModel
    {
        public IRequirement Requirement { get; private set; }
        public IPrice Price { get; private set; }
        public bool Bought { get; private set; }
        public bool Hired { get; private set; }
        public bool JustUpgraded { get; private set; }
        /// <summary>
        /// The "levels" child is registered only in Initialization, so this property and
        /// CurrentLevel and NextLevel depend on that having run.
        /// </summary>
        public HeroLevels Levels { get { return (HeroLevels) GetChild("levels"); } }
        public double UpgradeTs { get; private set; }
        public double CooldownTs { get; private set; }

        public readonly HeroEvent HeroEvent;
        /// <summary>
        /// Level ids are decimal strings counted from "0"; NextLevel and CheckUpgrade add one to
        /// the parsed value, so "3" leads to "4".
        /// </summary>
        private string _currentLevel;

        public Hero(string id, RawNode descrNode, RawNode initNode, HeroEvent heroEvent, IUser user)
            : base(id, descrNode, initNode, heroEvent, user)
        {
            HeroEvent = heroEvent;
            UpgradeTs = initNode.GetDouble("upgrade_ts", 0);
            CooldownTs = initNode.GetDouble("cooldown_ts", 0);
            _currentLevel = initNode.GetString("level", "0");
            Bought = initNode.GetBool("bought", false);
            Hired = initNode.GetBool("hired", false);
            JustUpgraded = initNode.GetBool("just_upgraded", false);
        }

        public HeroLevel CurrentLevel { get { return Levels[_currentLevel]; } }
        /// <summary>
        /// Check CheckUpgrade before using this, because the next id may not exist on the last
        /// level.
        /// </summary>
        public HeroLevel NextLevel { get { return Levels[(int.Parse(_currentLevel) + 1).ToString()]; } }

        public override void Initialization()
        {
            // Requirement and Price stay null until this runs.
            Requirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement", '/'), _user);
            Price = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("price", '/'), _user);

            AddChild("levels", () => new HeroLevels("levels", _descrNode.GetNode("levels", '/'), RawNode.emptyNode, HeroEvent.HeroLevelEvent, _user));
        }

        public void Buy()
        {
            // Payment happens before any state changes, so a Pay that throws leaves the hero
            // unbought and raises no event.
            Price.Pay();
            Bought = true;
            Event.Call(HeroEvent.Buy, this, new HeroParams(), _user);
        }

        /// <summary>
        /// Sets the flag without paying or raising an event; HeroReward relies on this.
        /// </summary>
        public void SetBouth()
        {
            Bought = true;
        }

        public void Upgrade()
        {
            // The next level's price is charged, then that level becomes current, so InUpgrade
            // then measures against the new level's UpgradeTime starting from now.
            NextLevel.Price.Pay();
            _currentLevel = NextLevel.Id;
            UpgradeTs = TimeValue.GetUnixTimeDouble();
            JustUpgraded = true;
            Event.Call(HeroEvent.Upgrade, this, new HeroParams(), _user);
        }

        public void SkipUpgrade()
        {
            // The charge is the time remaining: with UpgradeTime 3600 and 1000 seconds elapsed
            // since UpgradeTs, Pay receives 2600. Resetting UpgradeTs to 0 makes InUpgrade false.
            CurrentLevel.SkipUpgradePriceBuilder.Pay((int)(CurrentLevel.UpgradeTime - TimeValue.GetUnixTimeDouble() + UpgradeTs));
            UpgradeTs = 0;
            Event.Call(HeroEvent.SkipUpgrade, this, new HeroParams(), _user);
        }

        public void BattleStarted()
        {
            // Clears the flag set by Upgrade; no event is raised.
            JustUpgraded = false;
        }

        public void Cooldown()
        {
            // Starts the cooldown and releases the hero without paying or raising an event.
            CooldownTs = TimeValue.GetUnixTimeDouble();
            Hired = false;
        }

        public void Hire()
        {
            CurrentLevel.HirePrice.Pay();
            Hired = true;
            Event.Call(HeroEvent.Hire, this, new HeroParams(), _user);
        }

        public void SkipCooldown()
        {
            // The remaining cooldown seconds are charged the same way as in SkipUpgrade, and
            // CooldownTs is zeroed so that InCooldown reports false.
            CurrentLevel.SkipCooldownPriceBuilder.Pay((int)(CurrentLevel.CooldownTime - TimeValue.GetUnixTimeDouble() + CooldownTs));
            CooldownTs = 0;
            Event.Call(HeroEvent.SkipCooldown, this, new HeroParams(), _user);
        }

        public bool CheckUpgrade()
        {
            var next = (int.Parse(_currentLevel) + 1).ToString();
            return Levels.Exist(next);
        }

        public bool InCooldown()
        {
            // The cooldown runs from CooldownTs for the current level's CooldownTime; at 0 it
            // counts as finished once the current time passes CooldownTime.
            return CurrentLevel.CooldownTime + CooldownTs > TimeValue.GetUnixTime();
        }

        public bool InUpgrade()
        {
            return CurrentLevel.UpgradeTime + UpgradeTs > TimeValue.GetUnixTime();
        }
    }

    /// <summary>
    /// Passes when the hero resolved from this requirement's path result has been bought.
    /// </summary>
    public class HeroBoughtRequirement : Requirement
    {
        public HeroBoughtRequirement(RawNode rawNode, IUser user)
            : base(rawNode, user)
        {
        }

        public override bool Check()
        {
            var hero = Path.PathResult.GetResult<Hero>();

            return (hero.Bought);
        }
    }

    /// <summary>
    /// One instance is shared by a hero and its levels; HeroLevelEvent is handed down to the
    /// HeroLevels child.
    /// </summary>
    public class HeroEvent : IModelEvent
    {
        public HeroLevelEvent HeroLevelEvent = new HeroLevelEvent();
        public EventCategory Upgrade = new EventCategory("hero_upgrade");
        public EventCategory SkipUpgrade = new EventCategory("hero_skip_upgrade");
        public EventCategory SkipCooldown = new EventCategory("hero_skip_cooldown");
        public EventCategory Buy = new EventCategory("hero_buy");
        public EventCategory Hire = new EventCategory("hero_hire");
    }

    public class HeroParams : IModelParams
    {
        /// <summary>
        /// Every call in this file passes no arguments, so both ids stay empty strings.
        /// </summary>
        public HeroParams(string slotId = "", string boosterId = "")
        {
            SlotId = slotId;
            BoosterId = boosterId;
        }

        public string SlotId { get; private set; }
        public string BoosterId { get; private set; }
    }
}

namespace Assets.framework.models.heroes
{
    using assets.framework.models.rewards;
    using assets.framework.models.rewards.results;
    using assets.framework.core.repositories;
    using assets.framework.models.users;

    public class HeroReward : Reward
    {
        public HeroReward(RawNode rawNode, IUser user)
            : base(rawNode, user)
        {
        }

        protected override IRewardResult OnAward()
        {
            var pinReward = PinReward();
            // When no pinned reward is found, the result carries a null type and no hero is
            // changed.
            if (pinReward == null)
            {
                return new RewardResult(null);
            }

            var hero = pinReward.PathResult.GetResult<Hero>();
            // Marks the hero bought directly, skipping Price.
            hero.SetBouth();

            return new RewardResult(Type);
        }
    }
}
