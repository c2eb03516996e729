using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using assets.framework.commands;
using assets.framework.core.repositories;
using assets.framework.models.time;
using assets.framework.service;
using Assets.game;
using Assets.game.bundles;
using Assets.game.bundles.repositories;
using Assets.game.bundles.simple;
using Assets.game.Components;
using Assets.game.config;
using Assets.game.modelsView;
using Assets.game.stateManager;
using GameServer;
using UnityEngine;
using Timer = Assets.game.Timer;

namespace Game.Tests.Startup
{
    /// <summary>
    /// The start-up as AppInitialization runs it against the game-server stand-in, serving the
    /// small data set beside these tests: the references pack, the sign-in, the player's "get", then
    /// the models, the program's own factory and command registrations and the StateManager. The
    /// screens are not opened.
    /// </summary>
    internal sealed class StartupGame : IDisposable
    {
        public readonly GameServerStandIn Server = new GameServerStandIn(DataDir(), 0);
        public readonly NetworkChecker NetworkChecker = new NetworkChecker();
        public IosConfig Config;
        public CommandManager CommandManager;
        public StateManager StateManager;

        public static StartupGame Boot()
        {
            GameSetup.Reset();
            var game = new StartupGame();
            game.Server.Start();
            IosConfig.StaticServerUrl = game.Server.Url;
            IosConfig.StaticAssetbundleBaseUrl = game.Server.ReferencesUrl;
            IosConfig.StaticBattleLoginUrl = game.Server.LoginUrl;

            GameSetup.RegisterFactories();
            game.Config = new IosConfig(null);

            var index = new JsonResource(game.Config.AssetbundleBaseUrl);
            index.LoadWWW(false, true, "references_pack.json");
            Run(() => index.IsComplete);
            var pack = new ReferencesDataResource(game.Config.AssetbundleBaseUrl);
            pack.LoadWWW(false, true, index.RawNode.GetString("references"));
            Run(() => pack.IsComplete);
            var repositories = new Repositories(pack.RawNode);

            Check(game.Config.Init(repositories, game.NetworkChecker), "the config's Init failed");
            var signedIn = false;
            game.Config.AuthenticationManager.OnGetAuthData += (uid, auth) => signedIn = true;
            game.Config.AuthenticationManager.GetAuthData();
            Run(() => signedIn);

            RawNode answer = null;
            var service = game.Config.Service;
            service.SingleRequest(new Request("get", new Dictionary<string, object> {{"ts", TimeValue.GetUnixTime()}},
                node => answer = node, node => Check(false, "get failed")), game.Config.UseRequestsCompression);
            Run(() => answer != null);

            var player = new Player(service.Uid, repositories, answer.GetNode("player", '/'), game.Config);
            TimeValue.SetServerTime(answer.GetDouble("time"));
            var views = new AllViews(repositories, game.Config, player);
            game.CommandManager = new CommandManager(service, player);
            GameSetup.RegisterCommands(game.CommandManager, player);
            // As LoadCoroutine does: enumerating builds every construction slot, so that a purchase
            // finds a free one.
            foreach (var slot in player.BuilderMaps["0"].CurrentConstructions)
            {
            }

            new GameObject("Audio").AddComponent<SoundManagerCustom>();
            game.StateManager = new StateManager(player, repositories, views, service, null, null, game.Config);
            return game;
        }

        /// <summary>
        /// Runs game frames, and what GameLoop runs beside them (timers, resources, progress
        /// checkers), until done holds; at most 15 seconds.
        /// </summary>
        public static bool RunUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 15)
            {
                EngineLoop.Frame(0.25f);
                Timer.Process();
                WebResource.Process();
                ProgressChecker.Process();
                Thread.Sleep(10);
            }
            return done();
        }

        public void Dispose()
        {
            // As AppInitialization.Dispose: the connection check stops with the game.
            NetworkChecker.Dispose();
            Server.Dispose();
        }

        private static void Run(Func<bool> done)
        {
            Check(RunUntil(done), "start-up stalled");
        }

        private static void Check(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        private static string DataDir()
        {
            return Path.Combine(GameSetup.ProjectDir, "tests", "Game.Tests", "Startup", "data");
        }
    }
}
