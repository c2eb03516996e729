using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Assets.game.views;
using Assets.game.views.Map;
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
        /// A new player: the references and the player's state come from data/ through the server stand-in, and the
        /// first screen that RunGame picks (the map) opens on that player; typed lines then reach it.
        /// </summary>
        [Fact]
        public void FirstScreen_OpensOnThePlayerFromData()
        {
            using (var session = Session.Start())
            {
                var screen = Assert.IsType<UiMapScreenView>(Program.FirstScreen());
                Assert.Equal("UIMapScreenView", screen.Id);

                var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(DataDir(), "player.json"))).RootElement;
                Assert.Equal(data.GetProperty("static_resources").GetProperty("crystals").GetProperty("amount").GetInt32(),
                    session.StateManager.Player.StaticResources["crystals"].Amount);
                Assert.NotNull(session.Server.PlayerState(session.StateManager.Service.Uid));

                // The map shows the player's first battle, and the player's marker stands on the road.
                Assert.NotNull(screen.GetComponentsInChildren<UiMapMarkerView>().SingleOrDefault(m => m.name == "MapMarker_0"));
                Assert.True(screen.GetComponentInChildren<UiPlayerMarkerView>().gameObject.activeInHierarchy);
                // The balloon that a new player has never had is generated and sent in a command package.
                Assert.True(Program.RunFrames(() => session.Server.Commands.Any(c => c.Key == "balloon_generate"), 600));

                // Typed input: look lists the map's tappable objects; an unknown object is named and the session goes on.
                Assert.Contains("\n  MapMarker_0", session.Type("look"));
                Assert.StartsWith("no_such_object is not on the screen", session.Type("tap no_such_object"));
                Assert.Contains("screen UIMapScreenView initialised", session.Type("wait 0.1"));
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
