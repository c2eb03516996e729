/*
 * Describes one hero level. The constructor reads its fixed timings and booster ids from the
 * description node; Initialization later builds its requirement, its upgrade and hire prices, and
 * the two builders that price skipping an upgrade or cooldown.
 */
#region

using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.amountBuilders;
using assets.framework.models.prices;
using assets.framework.models.requirement;
using assets.framework.models.users;
using System.Collections.Generic;
using assets.framework.core.events;

#endregion

namespace Assets.framework.models.heroes.levels
{
    #region

    #endregion
    public class HeroLevel : LazyModel
    {
        /// <summary>
        /// Hero adds this to UpgradeTs and compares the sum with the current Unix time, so it is in
        /// the same units; 0 means no wait.
        /// </summary>
        public int UpgradeTime { get; private set; }
        /// <summary>
        /// Added to CooldownTs in Hero.InCooldown; 0 when the description omits it.
        /// </summary>
        public int CooldownTime { get; private set; }
        public IRequirement Requirement { get; private set; }
        public IPrice Price { get; private set; }
        public IPrice HirePrice { get; private set; }
        public PriceBuilder SkipCooldownPriceBuilder { get; private set; }
        public PriceBuilder SkipUpgradePriceBuilder { get; private set; }
        /// <summary>
        /// A new list is made from the node's string array, so changes to it stay local to this
        /// level.
        /// </summary>
        public List<string> Boosters { get; private set; }

        public readonly HeroLevelEvent HeroLevelEvent;

        public HeroLevel(string id, RawNode descrNode, RawNode initNode, HeroLevelEvent actionEvent, IUser user)
            : base(id, descrNode, initNode, actionEvent, user)
        {
            HeroLevelEvent = actionEvent;
            UpgradeTime = descrNode.GetInt("upgrade_time", 0);
            CooldownTime = descrNode.GetInt("cooldown_time", 0);
            Boosters = new List<string>(descrNode.GetStringArray("boosters"));
        }

        public override void Initialization()
        {
            Requirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement", '/'), _user);
            Price = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("price", '/'), _user);
            HirePrice = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("hire_price", '/'), _user);
            // Hero passes these builders the remaining seconds, which turns leftover time into a
            // price.
            SkipCooldownPriceBuilder = new PriceBuilder(_descrNode.GetNode("skip_cooldown_price_builder", '/'), _user);
            SkipUpgradePriceBuilder = new PriceBuilder(_descrNode.GetNode("skip_upgrade_price_builder", '/'), _user);
        }
    }
}
