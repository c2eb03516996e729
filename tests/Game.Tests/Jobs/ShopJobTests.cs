/*
 * Drives the shop through a typed session on returning_player.json, which starts with 200
 * crystals, so every price shows up as a drop from 200. The tests tap the resource counters' buy
 * buttons, tabs and items, and then check three things: which tab the look lists as off, the
 * command JSON the server received, and the player's resources. Purchases for crystals go out as
 * converter, action or daily_bonus commands. A real-money tap gives nothing unless
 * InAppStore.SetPaid has marked the product first, and then it sends transaction_use.
 */
using System.Linq;
using assets.framework.models.time;
using Billing;
using Assets.game.views.Dialogs;
using Assets.game.views.Dialogs.starterPackView;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The shop, on the returning player: the resource
    /// counters' buy buttons, resources and the shield for crystals, the daily bonus.
    /// </summary>
    public class ShopJobTests
    {
        /// <summary>
        /// The crystals counter's buy button is found under its static resource view. Gold and food
        /// are told apart as the second and third of the same-named buy buttons.
        /// </summary>
        const string Crystals = "UiStaticResourceView(Clone)/BuyButtonPlacer/buy_button(Clone)";
        const string Gold = "buy_button(Clone)#2";
        const string Food = "buy_button(Clone)#3";

        /// <summary>
        /// The line of a look that names this object.
        /// </summary>
        static string Line(string look, string name)
        {
            // The look lists each object on a line indented by two spaces, with its name followed
            // by a space and then any quoted texts or state. Requiring that space or the end of
            // the line keeps a name from matching a longer one that starts the same way. Single
            // throws when no line or several lines match, which fails the test.
            return look.Split('\n').Select(l => l.TrimEnd('\r')).Single(l => l.StartsWith("  " + name + " ") || l == "  " + name);
        }

        [Fact]
        public void GoldAndFoodBuyButtons_OpenTheShopOnTheResourcesTab()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                var look = session.Type("tap " + Gold);
                Assert.Contains("dialog UITransactionsView", look);
                look = session.Type("look");
                // The shown tab is listed as off, so gold's button opens the shop on resources.
                Assert.Contains("TabsResources (off)", look);
                // The gold_10 row: 200 gold for 2 crystals.
                Assert.Contains("\"ui-shop_gold_10\" \"200\" \"2\"", look);

                Assert.DoesNotContain("dialog UITransactionsView", session.Type("tap close_button(Clone)"));
                session.Type("tap " + Food);
                look = session.Type("look");
                Assert.Contains("TabsResources (off)", look);
                Assert.Contains("\"ui-shop_food_10\" \"100\" \"1\"", look);
            }
        }

        [Fact]
        public void GoldForCrystals_SendsTheConverterAndTurnsCrystalsIntoGold()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                var player = session.StateManager.Player;
                int gold = player.LimitedResources["gold"].Amount;
                session.Type("tap " + Gold);
                session.Type("tap GridGoldResources/UiTransactionItem(Clone)/IpadItem");

                session.Type("wait 3");
                Assert.Contains(session.Server.Commands, c => c.Key == "converter" && c.Value == "{\"converter\":\"gold_10\",\"amount\":200}");
                // Converting adds 200 gold and takes 2 crystals, so crystals go from 200 to 198.
                Assert.Equal(gold + 200, player.LimitedResources["gold"].Amount);
                Assert.Equal(198, player.StaticResources["crystals"].Amount);
            }
        }

        [Fact]
        public void ResourcesShortOfCrystals_ShowTheCrystalsTabAndSendNothing()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                var player = session.StateManager.Player;
                int gold = player.LimitedResources["gold"].Amount;
                // Leaves 1 crystal, short of the 2 the gold pack costs.
                player.StaticResources["crystals"].Increment(-199);
                session.Type("tap " + Gold);
                session.Type("tap GridGoldResources/UiTransactionItem(Clone)/IpadItem");

                // Short of crystals, the shop switches to the crystals tab, and no converter
                // command is sent.
                Assert.Contains("TabsCrystal (off)", session.Type("look"));
                session.Type("wait 3");
                Assert.DoesNotContain(session.Server.Commands, c => c.Key == "converter");
                Assert.Equal(gold, player.LimitedResources["gold"].Amount);
            }
        }

        [Fact]
        public void ShieldForCrystals_SendsTheActionAndThenCoolsDown()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                var player = session.StateManager.Player;
                session.Type("tap " + Gold);
                session.Type("tap TabsShield");
                session.Type("tap GridShield/UiTransactionItem(Clone)/IpadItem");
                session.Type("wait 3");
                Assert.Contains(session.Server.Commands, c => c.Key == "action" && c.Value == "{\"action\":\"buy_shield_short\"}");
                // The short shield costs 10 crystals, going from 200 to 190.
                Assert.Equal(190, player.StaticResources["crystals"].Amount);
                // The shield's time resource now ends 50 to 60 seconds after the current Unix
                // time.
                Assert.InRange(player.TimeResources["shield"].Amount - TimeValue.GetUnixTime(), 50, 60);

                // The cooldown's requirement holds the other shield back.
                session.Type("tap GridShield/UiTransactionItem(Clone)#2/IpadItem");
                session.Type("wait 3");
                // There is still one action command and no extra crystals spent, so the second
                // shield was refused before anything was sent.
                Assert.Single(session.Server.Commands, c => c.Key == "action");
                Assert.Equal(190, player.StaticResources["crystals"].Amount);
            }
        }

        [Fact]
        public void DailyBonus_CrystalsButtonOpensItsTabAndGetGivesTheDaysReward()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                var player = session.StateManager.Player;
                const string Day1 = "0_UiTransactionItem(Clone)/IpadItem/GetButtonPlacer/button_Medium_TextPrice(Clone)";
                const string Day2 = "1_UiTransactionItem(Clone)/IpadItem/GetButtonPlacer/button_Medium_TextPrice(Clone)";
                session.Type("tap " + Crystals);
                var look = session.Type("look");
                Assert.Contains("TabsDailyBonus (off)", look);
                // Day 2's button starts out off, while day 1's can be taken.
                Assert.EndsWith(" (off)", Line(look, Day2));

                session.Type("tap " + Day1);
                session.Type("wait 3");
                Assert.Contains(session.Server.Commands, c => c.Key == "daily_bonus" && c.Value == "{\"action\":\"day1\"}");
                // Day 1 gives 10 crystals, so crystals go from 200 to 210.
                Assert.Equal(210, player.StaticResources["crystals"].Amount);
                look = session.Type("look");
                Assert.EndsWith(" (off)", Line(look, Day1));
                // Once day 1 is taken, both days' buttons are off.
                Assert.EndsWith(" (off)", Line(look, Day2));

                // Spent, the bonus no longer leads: the button opens the crystals.
                session.Type("tap close_button(Clone)");
                session.Type("tap " + Crystals);
                Assert.Contains("TabsCrystal (off)", session.Type("look"));
                // Reopening sends no second daily_bonus command.
                Assert.Single(session.Server.Commands, c => c.Key == "daily_bonus");
            }
        }
        [Fact]
        public void StarterPackButton_OpensItsDialogWithTheRewardsAndCloses()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // The city makes the offer's button a second after it opens.
                session.Type("wait 1");
                // The tap's output names the pack dialog once it opens.
                Assert.Contains("dialog UiStarterPackView", session.Type("tap buy_starterpack_button"));
                var look = session.Type("look");
                Assert.Contains("buy_starter_pack_button(Clone)", look);
                Assert.Contains("UIConversations(Clone) \"A starter pack for a new chief: crystals, gold and food at a bargain.\"", look);
                // Crystals, gold and food; the pack's own marker is hidden.
                Assert.Equal(3, Object.FindObjectsOfType<UiStarterPackItem>().Length);

                Assert.DoesNotContain("dialog UiStarterPackView", session.Type("tap close_button(Clone)"));
                session.Type("wait 2");
                // Two seconds after the close, the conversation controller is gone.
                Assert.Null(Object.FindObjectOfType<UiConversationController>());
                Assert.Contains("buy_starterpack_button", session.Type("look"));
            }
        }

        [Fact]
        public void OfferTab_ShowsTheEndlessSalesDialog()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap " + Gold);
                session.Type("tap TabsOfferX5");
                var offer = Object.FindObjectOfType<UiOfferView>();
                Assert.NotNull(offer);
                // The offer tab shows a UiOfferView with its iPad layout active.
                Assert.True(offer.IPadOrientation.gameObject.activeInHierarchy);
                Assert.Contains("BuyButtonPlacer/button_Medium_TextPrice(Clone)", session.Type("look"));
            }
        }
        [Fact]
        public void RealMoney_APackAnOfferAndTheStarterPackStayUnpaid()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                var player = session.StateManager.Player;
                session.Type("tap " + Gold);
                session.Type("tap TabsCrystal");
                session.Type("tap GridCrystals/0_UiTransactionItem(Clone)/IpadItem");
                // No UILoadingBattleDialog appears after a real-money tap on the crystals pack,
                // the offer or the starter pack.
                Assert.Null(Object.FindObjectOfType<UILoadingBattleDialog>());
                session.Type("tap TabsOfferX5");
                session.Type("tap BuyButtonPlacer/button_Medium_TextPrice(Clone)");
                Assert.Null(Object.FindObjectOfType<UILoadingBattleDialog>());
                session.Type("tap close_button(Clone)");
                session.Type("tap buy_starterpack_button");
                session.Type("tap buy_starter_pack_button(Clone)");
                Assert.Null(Object.FindObjectOfType<UILoadingBattleDialog>());
                // The starter pack dialog is still open after three seconds.
                Assert.Contains("dialog UiStarterPackView", session.Type("wait 3"));

                Assert.DoesNotContain(session.Server.Commands, c => c.Key == "transaction_use");
                // Nothing unpaid was given: no transaction_use, crystals still 200, and
                // starter_pack_bought still 0.
                Assert.Equal(200, player.StaticResources["crystals"].Amount);
                Assert.Equal(0, player.StaticResources["starter_pack_bought"].Amount);
            }
        }

        [Fact]
        public void RealMoney_APackMarkedPaidIsUsedAndGiven()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap " + Gold);
                session.Type("tap TabsCrystal");
                // Marks crystals_small as paid before its tap, so the purchase goes through.
                InAppStore.SetPaid("crystals_small");
                session.Type("tap GridCrystals/0_UiTransactionItem(Clone)/IpadItem");
                session.Type("wait 3");

                Assert.Contains(session.Server.Commands, c => c.Key == "transaction_use" && c.Value == "{\"transaction\":\"crystals_small\"}");
                // The small pack adds 100 crystals, taking them from 200 to 300.
                Assert.Equal(300, session.StateManager.Player.StaticResources["crystals"].Amount);
                // The used transaction is recorded exactly once under its product name.
                Assert.Single(session.StateManager.Player.UsedTransactions.Transactions["crystals_small"]);
            }
        }
    }
}
