/*
 * Opens the tavern dialog from the city and drives buying, hiring and upgrading heroes by taps. It
 * then checks the command sent for each action through session.Command, along with the player's
 * heroes and resources.
 */
using System.Linq;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Heroes and the tavern, driven by typed input on the returning player: hero 0 bought and hired
    /// (card HeroView_1000), hero 1 bought (HeroView_1001), hero 2 for 50 crystals (HeroView_3002); 500 gold,
    /// 200 crystals.
    /// </summary>
    public class TavernJobTests
    {
        /// <summary>
        /// {0} takes the HeroView number, such as 3002 for hero 2. The same button buys, hires or
        /// opens the skip dialog, depending on the hero's state.
        /// </summary>
        const string Card = "tap HeroView_{0}/ButtonPlace/button_Medium_TextPrice(Clone)";

        [Fact]
        public void Buy_AHeroForCrystals_FromItsUnlockPanel()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                Assert.Contains("dialog UITavern", session.Type("tap pvp_button(Clone)"));
                session.Type(string.Format(Card, 3002));
                session.Type("tap BuyButtonPlace/button_Large_TextPrice(Clone)");

                Assert.Equal("{\"hero\":\"2\"}", session.Command("hero_buy"));
                Assert.True(session.StateManager.Player.Heroes["2"].Bought);
                // 200 crystals less hero 2's price of 50 leaves 150.
                Assert.Equal(150, session.StateManager.Player.StaticResources["crystals"].Amount);
                Assert.Contains("HeroView_3002/ButtonPlace/button_Medium_TextPrice(Clone) \"ui-attack\"", session.Type("look"));
            }
        }

        [Fact]
        public void Hire_AHeroNotHired_PaysGoldAndLooksForAnOpponent()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap pvp_button(Clone)");
                session.Type(string.Format(Card, 1001));

                Assert.Equal("{\"hero\":\"1\"}", session.Command("hero_hire"));
                Assert.True(session.StateManager.Player.Heroes["1"].Hired);
                // 500 gold less the hire leaves 440, so hiring hero 1 costs 60.
                Assert.Equal(440, session.StateManager.Player.LimitedResources["gold"].Amount);
                // Within three seconds of the hire, a get_friend request is printed, which is the
                // search for an opponent.
                Assert.Contains("\"get_friend\"", session.Type("wait 3"));
            }
        }

        [Fact]
        public void Upgrade_FromTheTavernBuilding_ThenItsTrainingSkippedForCrystals()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap heroes_tavern");
                Assert.Contains("dialog UITavern", session.Type("tap building_menu_button_tavern(Clone)"));
                session.Type("tap HeroView_1000/UpgradeButtonPlace/button_Medium_TextPrice(Clone)");
                session.Type("tap UpgradeButtonPlace/button_Large_TextPrice(Clone)");

                Assert.Equal("{\"hero\":\"0\"}", session.Command("hero_upgrade"));
                var hero = session.StateManager.Player.Heroes["0"];
                Assert.Equal("1", hero.CurrentLevel.Id);
                Assert.True(hero.InUpgrade());
                // The upgrade took 200 of the 500 gold.
                Assert.Equal(300, session.StateManager.Player.LimitedResources["gold"].Amount);
                // Only one hero trains at a time: the other cards' upgrade buttons give way to the lock.
                Assert.DoesNotContain("HeroView_1001/UpgradeButtonPlace", session.Type("look"));

                // Tapping the training hero's own card button opens the skip dialog.
                Assert.Contains("dialog UiSkipRequirement", session.Type(string.Format(Card, 1000)));
                session.Type("tap SkipButtonPlacer/button_Large_TextPrice(Clone)");

                Assert.Equal("{\"hero\":\"0\"}", session.Command("hero_skip_upgrade"));
                Assert.False(hero.InUpgrade());
                // A fifth of a crystal for each of the training's 60 seconds that are left.
                Assert.InRange(session.StateManager.Player.StaticResources["crystals"].Amount, 188, 190);
                // Once no hero trains, the other cards' upgrade buttons come back.
                Assert.Contains("HeroView_1001/UpgradeButtonPlace", session.Type("look"));
            }
        }
    }
}
