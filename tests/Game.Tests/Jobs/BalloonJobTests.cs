using System.Linq;
using Assets.game.Components;
using Assets.game.views;
using Assets.game.views.Balloon;
using Assets.game.views.Dialogs;
using Assets.game.views.Field;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The balloon islands, driven by typed input on the returning player (data/returning_player.json):
    /// three balloons, past the first balloon. balloon_generate draws islands "1" then "0" from the fake_battle
    /// random (sin of seeds 1 and 2), and the chest index (sin of seed 3) picks island "1": the dialog's Island0
    /// is the chest island, Island1 the other. Both islands have the same field (balloons_view): ice under the
    /// green elements of cells 65 and 66; cell 56 one down makes the bottom row green and breaks both ice cells.
    /// On the chest island one of the two was made the chest trigger, so the chest stands on 65 or 66, under
    /// the blue pairs of cells 57 and 58 (or, fallen, 49 and 50); cell 67 one up lines row 7 up blue beside it.
    /// </summary>
    public class BalloonJobTests
    {
        [Fact]
        public void Start_GeneratesTheIslands_AndTheDialogListsThemWithTheAttemptsLeft()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("wait 2");
                Assert.Equal("{}", Command(session, "balloon_generate"));
                Assert.Contains("dialog UIBalloonDialog", session.Type("tap balloon"));

                var balloon = session.StateManager.Player.Balloons["0"];
                Assert.Equal(new[] { "1", "0" }, balloon.AvailableIslands);
                var dialog = Assert.IsType<UiBalloonDialogView>(session.StateManager.Display.CurrentDialog);
                Assert.Equal("*3", dialog.AttemptsLabel.text);
                Assert.False(dialog.CompletedLabel.gameObject.activeSelf);
                // Both islands are open: neither checked nor showing a found chest.
                Assert.All(dialog.Islands, island => Assert.False(island.CheckedSprite.enabled || island.ChestFoundSprite.enabled));
            }
        }

        [Fact]
        public void IslandTap_StartsTheIslandBattle_OneBalloonSpent_TheChestUnderOneIce()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                var output = StartIsland(session, "Island0");

                Assert.Contains("screen UIBalloonPvEScreenView initialised", output);
                Assert.Equal("{\"island\":\"1\"}", Command(session, "balloon_island_battle_start"));
                Assert.Equal(2, session.StateManager.Player.LimitedResources["balloons"].Amount);
                var map = Object.FindObjectOfType<FieldView>().Model;
                Assert.Equal(new[] { "chest_trigger", "ice" }, new[] { map[65], map[66] }.Select(c => c.Trigger.Id).OrderBy(id => id));
                Assert.Equal("bonus_chest", Assert.IsType<Assets.game.models.tasks.behaviours.ElementTask>(Assert.Single(map.Tasks)).ElementId);
            }
        }

        [Fact]
        public void Win_TheChestUncoveredAndOpened_SendsChestOpen_GivesTheReward_AndContinueGoesToTheCity()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartIsland(session, "Island0");
                session.Type("drag cell:56 0 -40");
                session.Type("wait 1");
                var map = Object.FindObjectOfType<FieldView>().Model;
                Assert.Single(map.GetAllCells(cell => map.IsCompareId(cell, "bonus_chest")));

                session.Type("drag cell:67 0 40");
                Assert.Contains("dialog UIBalloonVictoryDialog", session.Type("wait 3"));
                session.Type("wait 2");
                Assert.Equal("{\"island\":\"1\"}", Command(session, "balloon_chest_open"));
                var player = session.StateManager.Player;
                Assert.True(player.Balloons["0"].ChestOpened);
                Assert.Equal(220, player.StaticResources["crystals"].Amount);
                Assert.Equal(600, player.LimitedResources["gold"].Amount);
                Assert.Equal(2, player.StaticResources["first_balloon"].Amount);
                // The crystals and the gold have their rows; first_balloon is hidden.
                var dialog = Assert.IsType<UiPveBalloonVictoryController>(session.StateManager.Display.CurrentDialog);
                Assert.Equal(2, dialog.RewardsTable.GetComponentsInChildren<Assets.game.views.ResourcesView.CommonResourceRewardResultView>().Length);

                Assert.Contains("screen UIMainScreenView initialised", session.Type("tap ContinueButtonPlacerBig/button_Large_TextPrice(Clone)"));
                session.Type("tap balloon");
                var balloonDialog = Assert.IsType<UiBalloonDialogView>(session.StateManager.Display.CurrentDialog);
                Assert.True(balloonDialog.CompletedLabel.gameObject.activeSelf);
                Assert.Equal("*0", balloonDialog.AttemptsLabel.text);
            }
        }

        [Fact]
        public void Lose_TheIslandLeftWithNoChestAndNoIce_IsCleared_AndItsButtonGoesToTheCity()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartIsland(session, "Island1");
                session.Type("drag cell:56 0 -40");
                Assert.Contains("dialog UIBalloonLooseDialog", session.Type("wait 2"));
                session.Type("wait 2");
                Assert.Equal("{\"island\":\"0\"}", Command(session, "balloon_island_clear"));
                Assert.Equal(new[] { "0" }, session.StateManager.Player.Balloons["0"].IslandsCleared);

                Assert.Contains("screen UIMainScreenView initialised", session.Type("tap NextButtonPlacer/button_Medium_TextPrice(Clone)"));
                // The cleared island shows checked and starts nothing.
                session.Type("tap balloon");
                var dialog = Assert.IsType<UiBalloonDialogView>(session.StateManager.Display.CurrentDialog);
                Assert.True(dialog.Islands[1].CheckedSprite.enabled);
                session.Type("tap Island1");
                Assert.Single(session.Server.Commands, c => c.Key == "balloon_island_battle_start");
                Assert.Equal(2, session.StateManager.Player.LimitedResources["balloons"].Amount);
            }
        }

        [Fact]
        public void QuitOnTheChestIsland_ShowsTheLooseDialog_AndLeavesTheIslandUncleared()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartIsland(session, "Island0");
                // A first turn that breaks no ice: the quit button shows once a turn has ended.
                session.Type("drag cell:67 0 40");
                session.Type("wait 1");
                session.Type("tap quit_button(Clone)");
                session.Type("tap NoButtonPlacer/button_Medium_TextPrice(Clone)");
                Assert.Contains("dialog UIBalloonLooseDialog", session.Type("wait 2"));

                Assert.DoesNotContain(session.Server.Commands, c => c.Key == "balloon_island_clear");
                Assert.Empty(session.StateManager.Player.Balloons["0"].IslandsCleared);
                Assert.Equal("ui-balloon_defeat_chest", ((UiPveBalloonLooseDialog)session.StateManager.Display.CurrentDialog).NotDoneLabel.text);
            }
        }

        static string StartIsland(Session session, string island)
        {
            session.Type("tap balloon");
            var output = session.Type("tap " + island);
            // The tasks strip hides after three seconds; the field takes no swap before.
            return output + session.Type("wait 4");
        }

        static string Command(Session session, string name)
        {
            return session.Server.Commands.Last(c => c.Key == name).Value;
        }
    }
}
