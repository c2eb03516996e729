using System.Linq;
using Assets.game.views;
using Assets.game.views.Dialogs;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The defence log, driven by typed input on the returning player, whose pvp_incoming holds one attack
    /// by Gorm (1001, rating 140, hero 0): two stars, 12 rating points and 100 gold taken, and its replay as the
    /// game's PvpCompleteCommand wrote it in a fight on this player's city (FindFriendController's test mode): one swap,
    /// cell 17 to 18, that crushed half the city for two stars; the revenge fights Gorm's city from the server
    /// stand-in's data (data/players/1001.json).
    /// </summary>
    public class DefenceLogJobTests
    {
        const string Replay = "tap Record_0/ReplayButtonPlacer/button_Small_TextPrice(Clone)";

        [Fact]
        public void ReplaysButton_ListsTheAttack_AndSavesTheTimeSeen()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                Assert.Contains("4_replays_button \"1\"", session.Type("look"));
                Assert.Contains("dialog UIOfflineLogView", session.Type("tap 4_replays_button"));

                Assert.Contains("offline_log_ts", session.Command("save_client_data"));
                // The attacker's name comes with get_friends_social.
                session.Type("wait 2");
                Assert.Contains("Record_0 \"ui-log_defeat\" \"Gorm\" \"140\"", session.Type("look"));
                Assert.Contains("\"-12\" \"-100\"", session.Type("look"));
                Assert.False(string.IsNullOrEmpty(session.StateManager.Player.Settings.GetString("offline_log_ts", string.Empty)));
            }
        }

        [Fact]
        public void Replay_PlaysTheRecordedMoves_ThenTheEndDialogLeadsToTheCity()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap 4_replays_button");
                Assert.Contains("screen UIReplayScreenView", session.Type(Replay));
                var screen = Assert.IsType<UiReplayScreenView>(session.StateManager.Display.CurrentScreen);

                session.Type("tap StartButtonPlacer/button_Large_TextPrice(Clone)");
                Assert.Contains("dialog UIReplayEnd", session.Type("wait 10"));
                Assert.Equal(1, screen.MapModel.SpentSteps);

                Assert.Contains("screen UIMainScreenView", session.Type("tap HomeButtonPlacer/button_Large_TextPrice(Clone)"));
                Assert.Empty(session.Exceptions);
            }
        }

        [Fact]
        public void Revenge_OpensTheTavern_AndItsHeroFightsTheAttacker()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap 4_replays_button");
                Assert.Contains("dialog UITavern", session.Type("tap Record_0/RevengeButtonPlacer/button_Small_TextPrice(Clone)"));

                var shown = session.Type("tap HeroView_1000/ButtonPlace/button_Medium_TextPrice(Clone)") + session.Type("wait 8");
                Assert.Contains(" friend=1001) answered", shown);
                Assert.Contains("screen UIPvPScreenView", shown);
                var screen = Assert.IsType<UiPvPScreenView>(session.StateManager.Display.CurrentScreen);
                Assert.Equal("1001", screen.GetCurrentBattle().OpponentId);
                // A revenge has no other opponent to go on to.
                Assert.DoesNotContain("next_opponent_button", session.Type("look"));

                session.Type("tap button_Medium_TextPrice(Clone)");
                Assert.Equal("{\"hero\":\"0\"}", session.Command("begin_pvp"));
                Assert.Equal(1, session.StateManager.Player.IncomingPvp.Items["1001"].Revenged);
            }
        }
    }
}
