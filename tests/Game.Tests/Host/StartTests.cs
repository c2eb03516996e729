using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Assets.game.views;
using Assets.game.views.Builder.Buildings;
using GameServer;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests.Host
{
    /// <summary>
    /// The program's start as the host runs it: the scene, the game-server stand-in serving data/, and the frame loop.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The references and the player's state come from data/ through the server stand-in, and the first screen that
        /// RunGame picks opens on that player: with no tutorial pending and no A/B version active, the city, for the player
        /// past the tutorial (the new player's city) and for the returning one (GAME_PLAYER_FILE) alike; typed lines then
        /// reach it. The new player (data/player.json) starts on the tutorial instead (TutorialJobTests).
        /// </summary>
        [Theory]
        [InlineData("tutorial_done_player.json")]
        [InlineData("returning_player.json")]
        public void FirstScreen_IsTheCityOfThePlayerFromData(string playerFile)
        {
            using (var session = Session.Start(playerFile))
            {
                var screen = Assert.IsType<UiMainScreenView>(Program.FirstScreen());
                Assert.Equal("UIMainScreenView", screen.Id);

                var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(DataDir(), playerFile))).RootElement;
                Assert.Equal(data.GetProperty("static_resources").GetProperty("crystals").GetProperty("amount").GetInt32(),
                    session.StateManager.Player.StaticResources["crystals"].Amount);
                Assert.NotNull(session.Server.PlayerState(session.StateManager.Service.Uid));

                // Every building of the player's city stands on its first cell.
                var buildings = data.GetProperty("builder_maps").GetProperty("0").GetProperty("buildings").EnumerateObject()
                    .SelectMany(t => t.Value.GetProperty("collection").EnumerateObject()).ToList();
                Assert.Equal(buildings.Count, screen.UiBuilderView.Buildings.Count);
                foreach (var building in buildings)
                {
                    int cell = building.Value.GetProperty("cells")[0].GetInt32();
                    Assert.NotNull(screen.UiBuilderView.Cells[cell].BuildingPlace.GetComponentInChildren<UiBuildingView>());
                }

                // The balloon that a player has never had is generated and sent in a command package.
                Assert.True(Program.RunFrames(() => session.Server.Commands.Any(c => c.Key == "balloon_generate"), Program.SettleLimit));

                // Typed input: look lists the city's tappable objects; an unknown object is named and the session goes on.
                Assert.Contains("\n  build_button", session.Type("look"));
                Assert.StartsWith("no_such_object is not on the screen", session.Type("tap no_such_object"));
                Assert.Contains("screen UIMainScreenView initialised", session.Type("wait 0.1"));
            }
        }

        /// <summary>
        /// With the game's server down, the start-up ends in the code's own connection-error dialog
        /// (NetworkChecker.ShowErrorConnection), not in an exception.
        /// </summary>
        [Fact]
        public void ServerDown_EndsInTheConnectionErrorDialog()
        {
            using (var server = new GameServerStandIn(null, 0))
            {
                var exceptions = Start(server, Program.ConnectionLost);

                Assert.Empty(exceptions);
                Assert.True(Program.ConnectionLost());
                Assert.Null(Program.FirstScreen());
            }
        }

        static System.Collections.Generic.List<string> Start(GameServerStandIn server, Func<bool> done)
        {
            GameSetup.Reset();
            var exceptions = new System.Collections.Generic.List<string>();
            Application.LogCallback log = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception)
                {
                    exceptions.Add(condition);
                }
            };
            Application.logMessageReceived += log;
            try
            {
                Program.PointAt(server);
                Program.BuildScene();
                Program.RunFrames(() => exceptions.Count > 0 || done(), Program.FrameLimit);
            }
            finally
            {
                Application.logMessageReceived -= log;
            }

            return exceptions;
        }

        static string DataDir()
        {
            return Path.Combine(GameSetup.ProjectDir, "data");
        }
    }
}
