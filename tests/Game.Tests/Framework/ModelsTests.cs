/*
 * Checks the framework's models built from JSON against a test player from Fw: requirements,
 * prices, rewards, renewable and limited resources, a counter trigger, and paths. Tests that build
 * models first call GameSetup.Reset and then RegisterFactories, so the factory manager is fresh
 * and holds the registrations made at start-up. Each model is built against one user and then
 * reads or changes that user's resources, so the asserts trace amounts through the player's own
 * state. Tests that only read a player's resources skip the setup.
 */
using assets.framework.core.factories;
using assets.framework.models.paths;
using assets.framework.models.prices;
using assets.framework.models.randoms;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.renewableResources;
using assets.framework.models.resources.renewableResources.dynamicRenewableResource;
using assets.framework.models.resources.staticResources;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.time;
using Assets.framework.models.quests.triggers;
using Assets.game.users;
using Xunit;

namespace Game.Tests.Framework
{
    public class ModelsTests
    {
        /// <summary>
        /// A path fragment spliced into several models' JSON so that they act on the player's gold.
        /// </summary>
        private const string GoldPath = "'path':{'selector':'static_resources.gold'}";

        private static T Build<T>(User user, string json)
        {
            // Needs factories registered on the current FactoryManager instance, which
            // GameSetup.Reset replaces.
            return FactoryManager.Instance.Build<T>(Fw.Node(json), user);
        }

        [Fact]
        public void RequirementsAreCheckedAgainstThePlayersResources()
        {
            GameSetup.Reset();
            GameSetup.RegisterFactories();
            var user = Fw.Player(gold: 50);
            // Holds at first: gold 50 meets 40, and the player's storage meets 8.
            var both = Build<Requirement>(user, "{'type':'and','requirements':[{'type':'static_resource','amount':40," + GoldPath + "}," +
                "{'type':'limited_resource','amount':8,'path':{'selector':'limited_resources.storage'}}]}");
            var notRich = Build<Requirement>(user, "{'type':'not','requirement':{'type':'static_resource','amount':40," + GoldPath + "}}");
            var either = Build<Requirement>(user, "{'type':'or','requirements':[{'type':'static_resource','amount':40," + GoldPath + "}," +
                "{'type':'static_resource','amount':2,'path':{'selector':'static_resources.gems'}}]}");

            Assert.True(both.Check());
            Assert.False(notRich.Check());
            Assert.Equal("and", both.Id());
            Assert.IsType<LimitedResourceRequirement>(both.GetRequirement<LimitedResourceRequirement>());

            // Gold falls from 50 to 30, below 40, so 'and' and 'not' flip; 'or' still holds
            // through the gems branch, so the player has at least 2 gems.
            Fw.Gold(user).Increment(-20);

            Assert.False(both.Check());
            Assert.True(notRich.Check());
            Assert.True(either.Check());
        }

        [Fact]
        public void APriceIsPaidWhenAffordableAndRefusedOtherwise()
        {
            GameSetup.Reset();
            GameSetup.RegisterFactories();
            var user = Fw.Player(gold: 50);
            // Unlike a requirement's plain number, a price's amount is itself a model, here a
            // simple 30.
            IPrice price = Build<Price>(user, "{'type':'static_resource','amount':{'type':'simple','amount':30}," + GoldPath + "}");

            Assert.True(price.Check());
            price.Pay();
            // Paying 30 out of 50 leaves 20.
            Assert.Equal(20, Fw.Gold(user).Amount);

            Assert.False(price.Check());
            // Paying while the price is unaffordable changes nothing, so gold stays 20.
            price.Pay();
            Assert.Equal(20, Fw.Gold(user).Amount);
        }

        [Fact]
        public void RewardsAreAppliedToTheirResourcesAndReported()
        {
            GameSetup.Reset();
            GameSetup.RegisterFactories();
            var user = Fw.Player(gold: 50);
            IReward reward = Build<Reward>(user, "{'type':'composite','items':[" +
                "{'type':'static_resource','amount':{'type':'simple','amount':5}," + GoldPath + "}," +
                "{'type':'limited_resource','amount':{'type':'simple','amount':1},'path':{'selector':'limited_resources.storage'}}]}");

            var result = (CompositeRewardResult)reward.Award();

            // Gold goes from 50 to 55, and storage goes from 8 to 9.
            Assert.Equal(55, Fw.Gold(user).Amount);
            Assert.Equal(9, ((LimitedResources)user.GetChild("limited_resources"))["storage"].Amount);
            // The results keep the order of the composite's items.
            Assert.Equal(new[] {"static_resource", "limited_resource"}, System.Linq.Enumerable.Select(result.Results, r => r.Type));
        }

        [Fact]
        public void AOneOfRewardDrawsEachOptionByItsWeight()
        {
            GameSetup.Reset();
            GameSetup.RegisterFactories();
            var user = Fw.Player(gold: 50);
            // Two options of weight 1 each, drawn from the player's 'pve' random stream.
            IReward reward = Build<Reward>(user, "{'type':'composite_one','random':'pve','items':[" +
                "{'type':'weight','weight':1,'reward':{'type':'static_resource','amount':{'type':'simple','amount':1}," + GoldPath + "}}," +
                "{'type':'weight','weight':1,'reward':{'type':'static_resource','amount':{'type':'simple','amount':1},'path':{'selector':'static_resources.gems'}}}]}");

            for (int i = 0; i < 4; i++)
            {
                reward.Award();
            }

            // Four draws from the 'pve' stream land on both halves of the total weight.
            Assert.Equal(51, Fw.Gold(user).Amount);
            // Gold gained 1, so gems gained the other 3 draws, from 2 to 5.
            Assert.Equal(5, ((StaticResources)user.GetChild("static_resources"))["gems"].Amount);
        }

        [Fact]
        public void RenewableResourcesRefillByWholeIntervalsUpToTheirMaximum()
        {
            var recent = ((RenewableResources)Fw.Player(energyTs: Fw.Now() - 250).GetChild("renewable_resources"))["energy"];
            var old = ((RenewableResources)Fw.Player(energyTs: Fw.Now() - 5000).GetChild("renewable_resources"))["energy"];

            // A timestamp 5000 s ago refills only up to the refill limit of 10.
            Assert.Equal(8, recent.Amount);
            Assert.Equal(10, old.Amount);

            // Spending from full restarts the clock, so the time spent full earns nothing.
            old.Increment(-10);
            Assert.Equal(0, old.Amount);
            // A direct gain may pass the refill limit, up to the hard maximum.
            recent.Increment(30);
            // 8 plus 30 would be 38, but the gain stops at the hard maximum of 20.
            Assert.Equal(20, recent.Amount);

            // A building's generator (10 every 2 s) keeps the unfinished interval when read: 3 s give
            // one, and half a second past the next whole second a second one.
            double now = Fw.Now();
            var generator = new DynamicRenewableResourceModel(0, (int)now - 3);
            Assert.Equal(10, generator.GetAmount(40, 2, 10));
            // The generator started at floor(now) - 3, so this pins the elapsed time at 4.5 s: two
            // whole 2 s intervals give 20.
            TimeValue.SetServerTime(System.Math.Floor(now) + 1.5);
            try
            {
                Assert.Equal(20, generator.GetAmount(40, 2, 10));
            }
            finally
            {
                // Undoes the pinned server time even when the assert fails, so later tests don't
                // read it.
                TimeValue.SetServerTime(0);
            }
        }

        [Fact]
        public void ACounterTriggerWhoseSavedTotalMeetsItsAmount_CompletesOnActivation()
        {
            GameSetup.Reset();
            GameSetup.RegisterFactories();
            var user = Fw.Player(gold: 50);
            // The saved state already counts 2, which meets the configured amount of 2.
            var trigger = (Trigger)FactoryManager.Instance.Build(typeof(Trigger), "single_counter", "0",
                Fw.Node("{'type':'single_counter','amount':2,'counter':{'type':'limited_resource','path':{'selector':'limited_resources.storage'}}," +
                    "'reward':{'type':'static_resource','amount':{'type':'simple','amount':5}," + GoldPath + "}}"),
                Fw.Node("{'available':true,'amount':2}"), new TriggerEvent(), (assets.framework.models.users.IUser)user);
            // Runs before activation, which acts on the initialised state.
            trigger.Initialization();

            trigger.TriggerActivate();

            // Activation completes the trigger at once and pays its 5 gold reward: 50 becomes 55.
            Assert.Equal(55, Fw.Gold(user).Amount);
            Assert.True(trigger.IsCompleted());
            // A completed trigger is no longer offered.
            Assert.False(trigger.IsAvailable());
        }

        [Fact]
        public void LimitedResourcesStopAtTheirMaximumPlusBoost()
        {
            var storage = ((LimitedResources)Fw.Player().GetChild("limited_resources"))["storage"];

            storage.Increment(5);
            // The storage stops at its maximum of 10 although the +5 would pass it.
            Assert.Equal(10, storage.Amount);
            storage.IncrementBoost(5);
            storage.Increment(5);
            // The boost of 5 raises the limit to 15.
            Assert.Equal(15, storage.Amount);
            storage.Increment(-20);
            // A decrease to below zero (15 - 20) is refused outright, not clamped, so 15 stays.
            Assert.Equal(15, storage.Amount);
        }

        [Fact]
        public void PathsResolveKeysAndPickAvailableMatchesOfAPattern()
        {
            GameSetup.Reset();
            GameSetup.RegisterFactories();
            var user = Fw.Player();
            Random random = ((Randoms)user.GetChild("randoms"))["pve"];

            // An exact key resolves to the very resource object.
            Assert.Same(Fw.Gold(user), Path.Create(user, "static_resources.gold", null).PathResult.Result);
            // A path made from a resource gives back its dotted key.
            Assert.Equal("static_resources.gold", Path.Create(Fw.Gold(user)).ToString());
            // A pattern picks one of its matches with the given random stream.
            var picked = Path.Create(user, "static_resources.g*", random).PathResult.GetResult<StaticResource>();
            Assert.StartsWith("g", picked.Id);
            // A pattern with no match gives no path at all.
            Assert.Null(Path.Create(user, "static_resources.w*", random));
        }
    }
}
