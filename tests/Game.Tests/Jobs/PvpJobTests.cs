using System.IO;
using System.Linq;
using Assets.game.views;
using assets.framework.models.time;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// PvP fights, driven by typed input on the returning player: hero 0 hired (card HeroView_1000), pvp 120,
    /// 500 gold, 500 food, 200 crystals. The server stand-in's opponents are Gorm (data/players/1001.json: 400 gold, a
    /// townhall on cell 19, a tower on cell 53) and then Aiyana (1002). pvp_maps_view 0 holds blue elements so that
    /// cell 17 moved right and cell 21 moved left make lines of four beside Gorm's townhall (10 hp, 2 taken by the
    /// opening strike), which falls with its gold, and cell 30 moved left a line of three over the tower, the last task.
    /// The new player past the tutorials (tutorial_done_player.json) has won no battle, which PvP requires.
    /// </summary>
    public class PvpJobTests
    {
        const string Attack = "tap HeroView_1000/ButtonPlace/button_Medium_TextPrice(Clone)";

        [Fact]
        public void PvpButton_TheTavernsAttack_ShowsAnOpponentsCity_AndNextShowsAnother_WhoseGoldBuyButtonOpensTheStore()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap pvp_button(Clone)");
                session.Type(Attack);
                session.Type("wait 5");
                Assert.Contains("element_tower(Clone)#1 \"Gorm\" \"140\"", session.Type("look"));
                var battle = Screen(session).GetCurrentBattle();
                Assert.Equal("1001", battle.OpponentId);
                Assert.Equal(400, battle.LimitedResources["gold"].Amount);

                session.Type("tap next_opponent_button(Clone)");
                session.Type("wait 5");
                Assert.Contains("element_tower(Clone)#1 \"Aiyana\" \"95\"", session.Type("look"));
                Assert.Equal("1002", Screen(session).GetCurrentBattle().OpponentId);
                // Each opponent found costs 10 food (price_get for the townhall's level 1).
                Assert.Equal(480, session.StateManager.Player.LimitedResources["food"].Amount);
                // The screen's own gold bar (the first of the two) buys through the store.
                Assert.Contains("dialog UITransactionsView", session.Type("tap UiPvPLimitedResourceView(Clone)/BuyButtonPlacer/buy_button(Clone)"));
            }
        }

        [Fact]
        public void Win_SendsCompletePvp_RaisesRatingAndLoot_ThenTheHerosCooldownIsSkipped()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap pvp_button(Clone)");
                session.Type(Attack);
                session.Type("wait 3");
                session.Type("tap button_Medium_TextPrice(Clone)");
                Assert.Equal("{\"hero\":\"0\"}", session.Command("begin_pvp"));
                // The opening strike on every building plays out first.
                session.Type("wait 3");
                session.Type("drag cell:17 40 0");
                session.Type("wait 6");
                session.Type("drag cell:21 -40 0");
                session.Type("wait 6");
                session.Type("drag cell:30 -40 0");
                session.Type("wait 10");

                var look = session.Type("look");
                Assert.Contains("dialog UIPVPVictoryDialog", look);
                Assert.Contains("top_list_item(Clone)#1 \"Gorm\" \"140\"", look);
                Assert.Contains("\"stars\":66", session.Command("complete_pvp"));
                Assert.Contains("\\u0022replay\\u0022:", session.Command("complete_pvp"));
                Assert.Equal(132, session.StateManager.Player.StaticResources["pvp"].Amount);
                Assert.Equal(900, session.StateManager.Player.LimitedResources["gold"].Amount);

                Assert.Contains("screen UIMainScreenView", session.Type("tap ContinueBigButtonPlacer/button_Large_TextPrice(Clone)"));
                session.Type("tap pvp_button(Clone)");
                Assert.Contains("dialog UiSkipRequirement", session.Type(Attack));
                // The cooldown's seconds left are real ones, so they depend on how fast the machine played the fight.
                var cooldownTs = session.StateManager.Player.Heroes["0"].CooldownTs;
                var secondsLeftBefore = 60 - (TimeValue.GetUnixTimeDouble() - cooldownTs);
                session.Type("tap SkipButtonPlacer/button_Large_TextPrice(Clone)");
                var secondsLeftAfter = 60 - (TimeValue.GetUnixTimeDouble() - cooldownTs);
                Assert.Equal("{\"hero\":\"0\"}", session.Command("hero_skip_cooldown"));
                // A fifth of a crystal for each of the cooldown's 60 seconds that are left at the tap.
                Assert.InRange(200 - session.StateManager.Player.StaticResources["crystals"].Amount,
                    (int)(secondsLeftAfter / 5), (int)(secondsLeftBefore / 5));
            }
        }

        [Fact]
        public void Quit_SendsCompletePvpAsALoss_ShowsTheLossDialogWithATip()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap pvp_button(Clone)");
                session.Type(Attack);
                session.Type("wait 3");
                session.Type("tap button_Medium_TextPrice(Clone)");
                session.Type("tap quit_button(Clone)");
                // The confirmation's buttons change places: its yes, "ui-quit", stands on the left.
                Assert.Contains("dialog UIPVPLooseDialog", session.Type("tap NoButtonPlacer/button_Medium_TextPrice(Clone)"));

                Assert.Contains("\"stars\":0,", session.Command("complete_pvp"));
                Assert.Equal(113, session.StateManager.Player.StaticResources["pvp"].Amount);
                var look = session.Type("look");
                Assert.Contains("top_list_item(Clone)#2 \"Oona\" \"113\"", look);
                Assert.StartsWith("pvp_loose_tip_", UnityEngine.GameObject.Find("TipPlacer").transform.GetChild(0).name);
                Assert.Contains("screen UIMainScreenView", session.Type("tap HomeButtonPlacer/button_Medium_TextPrice(Clone)"));
            }
        }

        [Fact]
        public void Attack_WithNoOneOnTheServerToFight_TheSearchGivesUpWithAnErrorBox()
        {
            // The game's data/ without data/players: the server stand-in answers every get_friend {"result":"empty"}.
            string data = Session.CopyOfDataWithout("players");

            try
            {
                using (var session = Session.Start("returning_player.json", data))
                {
                    session.Type("tap pvp_button(Clone)");
                    var shown = session.Type(Attack);
                    // Each "empty" is followed by init_pvp and a new get_friend, four in all, a request a second at most.
                    for (int i = 0; i < 30 && Count(shown, "\"init_pvp\" of player 1 answered") < 4; i++)
                    {
                        shown += session.Type("wait 1");
                    }

                    Assert.Equal(4, Count(shown, "\"get_friend\" of player 1"));
                    Assert.Contains("dialog UIMessageBoxDialog", shown + session.Type("look"));
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void Locked_ForANewPlayerPastTheTutorials_ThePvpButtonShowsWhatUnlocksIt()
        {
            using (var session = Session.Start("tutorial_done_player.json"))
            {
                Assert.Contains("dialog UIPvpLockedView", session.Type("tap pvp_button(Clone)"));
                Assert.IsNotType<UiPvPScreenView>(session.StateManager.Display.CurrentScreen);
            }
        }

        static int Count(string printed, string line)
        {
            return printed.Split('\n').Count(l => l.Contains(line));
        }

        static UiPvPScreenView Screen(Session session)
        {
            return Assert.IsType<UiPvPScreenView>(session.StateManager.Display.CurrentScreen);
        }
    }
}
