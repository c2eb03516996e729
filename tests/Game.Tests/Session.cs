using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Assets.framework.models.buildings;
using Assets.game.stateManager;
using Assets.game.views;
using GameServer;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game started as the host starts it (scene, game-server stand-in on a free port, frames up to
    /// the first screen), then driven by typed lines as the host takes them from standard input.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        readonly object gate = new object();
        readonly Application.LogCallback log;
        readonly string prefsFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "session-prefs-" + Guid.NewGuid().ToString("N") + ".json");
        TextWriter output = TextWriter.Null;

        Session(string playerFile, string dataFolder)
        {
            Exceptions = new List<string>();
            log = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception)
                {
                    Exceptions.Add(condition + "\n" + stackTrace);
                }
            };
            Server = new GameServerStandIn(dataFolder, 0);
            if (playerFile != null)
            {
                Server.PlayerFile = playerFile;
            }

            Server.Log = message =>
            {
                lock (gate)
                {
                    output.WriteLine("game server: " + message);
                }
            };
        }

        public GameServerStandIn Server { get; private set; }

        public StateManager StateManager { get; private set; }

        /// <summary>
        /// What the last start printed: its stages (the loading, the dialogs shown, the first screen) and
        /// the server stand-in's lines.
        /// </summary>
        public string Started { get; private set; }

        /// <summary>
        /// The exceptions that the game logged, with their stack traces.
        /// </summary>
        public List<string> Exceptions { get; private set; }

        /// <summary>
        /// A copy of the game's data/ in a new temporary folder, without its sub-folder leftOut, for a
        /// Start's dataFolder; the caller deletes it.
        /// </summary>
        public static string CopyOfDataWithout(string leftOut)
        {
            string data = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(Path.GetDirectoryName(Application.dataPath), "data");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(f => !f.StartsWith(Path.Combine(source, leftOut))))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(source, data)));
                File.Copy(file, file.Replace(source, data));
            }

            return data;
        }

        /// <summary>
        /// A new account on data/&lt;playerFile&gt; (null: the server's default, data/player.json), the
        /// game up to its first screen; fails the test if it does not come up or throws. dataFolder: the
        /// server stand-in's data in place of data/.
        /// </summary>
        public static Session Start(string playerFile = null, string dataFolder = null)
        {
            GameSetup.Reset();
            var session = new Session(playerFile, dataFolder);
            Application.logMessageReceived += session.log;
            PlayerPrefs.StorageFile = session.prefsFile;
            try
            {
                session.Server.Start();
                Program.PointAt(session.Server);
                EngineLoop.SceneBuilder = level => Program.BuildScene();
                var screen = session.StartGame();
                Assert.Empty(session.Exceptions);
                Assert.True(screen != null, Program.ConnectionLost() ? "the game lost its connection" : "no screen came up");
                session.StateManager = (StateManager)typeof(UiView)
                    .GetProperty("StateManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
                return session;
            }
            catch
            {
                session.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The program started again on the same server stand-in: the same device signs in to the same
        /// account, whose state the server has kept, with the PlayerPrefs that the device kept (saved as
        /// the game quits); the game up to its first screen.
        /// </summary>
        public void Restart()
        {
            PlayerPrefs.Save();
            GameSetup.Reset();
            PlayerPrefs.StorageFile = prefsFile;
            Program.PointAt(Server);
            EngineLoop.SceneBuilder = level => Program.BuildScene();
            var screen = StartGame();
            Assert.Empty(Exceptions);
            Assert.True(screen != null, "no screen came up on the restart");
            StateManager = (StateManager)typeof(UiView)
                .GetProperty("StateManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
        }

        // Program.StartGame, its stages and the server stand-in's lines kept in Started.
        UiScreenView StartGame()
        {
            var started = new StringWriter();
            lock (gate)
            {
                output = TextWriter.Synchronized(started);
            }

            try
            {
                return Program.StartGame(output, () => Exceptions.Count > 0);
            }
            finally
            {
                lock (gate)
                {
                    output = TextWriter.Null;
                }

                Started = started.ToString();
            }
        }

        /// <summary>
        /// One typed line, handled as the host handles a line of standard input; returns what it
        /// printed, the server stand-in's lines among it. Fails the test when the game throws.
        /// </summary>
        public string Type(string line)
        {
            var written = new StringWriter();
            lock (gate)
            {
                output = TextWriter.Synchronized(written);
            }

            int before = Exceptions.Count;
            try
            {
                Program.Type(line, output);
            }
            finally
            {
                lock (gate)
                {
                    output = TextWriter.Null;
                }
            }

            Assert.True(Exceptions.Count == before, "\"" + line + "\" threw: " + string.Join("\n", Exceptions.GetRange(before, Exceptions.Count - before)));
            return written.ToString();
        }

        /// <summary>
        /// The parameters of the last command of that name that reached the server stand-in, once count of them
        /// have (the game sends its commands in packages on a one-second tick, each after the answer to the one
        /// before); frames run till then, ten seconds at most.
        /// </summary>
        public string Command(string name, int count = 1)
        {
            Program.RunFrames(() => Server.Commands.Count(c => c.Key == name) >= count, Program.SettleLimit);
            return Server.Commands.LastOrDefault(c => c.Key == name).Value;
        }

        /// <summary>
        /// The settings that the last save_client_data carried, as the client wrote them.
        /// </summary>
        public string Saved()
        {
            return (string)JsonNode.Parse(Command("save_client_data"))["data"];
        }

        /// <summary>
        /// The player's buildings of that template on the city's map.
        /// </summary>
        public Building[] Buildings(string template)
        {
            return StateManager.Player.BuilderMaps["0"].Buildings[template].GetCollection().Select(b => (Building)b.Value).ToArray();
        }

        public void Dispose()
        {
            Application.logMessageReceived -= log;
            Server.Dispose();
            EngineLoop.SceneBuilder = null;
            GameSetup.Reset();
            File.Delete(prefsFile);
        }
    }
}
