/*
 * Builds the game's StateManager without a scene. GameSetup is reset and its factories registered,
 * each JSON file under data/references becomes one repository entry keyed by its file name, and
 * the player is read from data/player.json. Server traffic goes to a MockService built from the
 * mock repository, wrapped so that each packaged request's text is added to the static Sent list,
 * which Boot clears. Complete and Fail then apply a battle's end to battle 0 of zone 0 on map 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using assets.framework.commands;
using assets.framework.core.repositories;
using assets.framework.service;
using Assets.game;
using Assets.game.bundles.repositories;
using Assets.game.Components;
using Assets.game.config;
using Assets.game.match3.model.events.modelParams;
using Assets.game.modelsView;
using Assets.game.stateManager;
using fastJSON;
using UnityEngine;

namespace Game.Tests.Match3
{
    /// <summary>
    /// The game's models as AppInitialization.LoadCoroutine builds them, from the shipped data/
    /// files, with the program's own factory and command registrations.
    /// </summary>
    internal static class Match3Game
    {
        /// <summary>
        /// Static, so it outlives each Boot. Boot clears it, and SentCommands hands out this same
        /// list.
        /// </summary>
        private static readonly List<string> Sent = new List<string>();

        public static StateManager Boot()
        {
            GameSetup.Reset();
            Sent.Clear();
            GameSetup.RegisterFactories();

            var references = new Dictionary<string, object>();
            foreach (var file in Directory.GetFiles(Path.Combine(DataDir(), "references"), "*.json"))
            {
                // Keyed by the file name without .json, so for example mock.json is stored under
                // mock, the name the service is built from below.
                references[Path.GetFileNameWithoutExtension(file)] = JSON.Instance.Parse(File.ReadAllText(file));
            }
            var repositories = new Repositories(new RawNode(references));
            var playerNode = new RawNode(JSON.Instance.Parse(File.ReadAllText(Path.Combine(DataDir(), "player.json"))));

            var config = new LocalConfig(null);
            var service = new RecordingService(new MockService(repositories.Get("mock")));
            var player = new Player("player", repositories, playerNode, config);
            var views = new AllViews(repositories, config, player);
            var commandManager = new CommandManager(service, player);
            GameSetup.RegisterCommands(commandManager, player);

            new GameObject("Audio").AddComponent<SoundManagerCustom>();
            return new StateManager(player, repositories, views, service, null, null, config);
        }

        /// <summary>What UiPvEScreenView.OnBattleWon does with the won battle.</summary>
        public static void Complete(StateManager game, BattleGameOverParams won)
        {
            // Always battle 0 of zone 0 on map 0, whatever battle the params came from. The won
            // score, crushed buildings and replay are passed along with true.
            var battle = game.Player.PveMaps["0"].Zones["0"].Battles["0"];
            battle.Complete(won.Score, won.CrushedBuildings, won.Replay, true);
        }

        /// <summary>What UiPvEScreenView.OnBattleFailed does with the failed battle.</summary>
        public static void Fail(StateManager game, BattleGameOverParams failed)
        {
            var battle = game.Player.PveMaps["0"].Zones["0"].Battles["0"];
            // Only the failed params' FuuuFactor and Seed reach the battle.
            battle.Fail(failed.FuuuFactor, failed.Seed);
        }

        /// <summary>The names of the commands sent to the server, in order.</summary>
        public static List<string> SentCommands()
        {
            // Not a copy: it keeps growing with later requests until the next Boot clears it.
            return Sent;
        }

        private static string DataDir()
        {
            return Path.Combine(GameSetup.ProjectDir, "data");
        }

        /// <summary>The offline service, noting each command it is given.</summary>
        private sealed class RecordingService : IService
        {
            /// <summary>
            /// Every member forwards to this service, and only PackageRequest also records.
            /// </summary>
            private readonly IService _service;

            public RecordingService(IService service)
            {
                _service = service;
            }

            public string Uid { get { return _service.Uid; } }
            public string Auth { get { return _service.Auth; } }
            public string BattleLoginUrl { get { return _service.BattleLoginUrl; } }
            public string LoginUrl { get { return _service.LoginUrl; } }
            public void SetAuth(string uid, string auth) { _service.SetAuth(uid, auth); }
            public void SetNetworkChecker(NetworkChecker networkChecker) { _service.SetNetworkChecker(networkChecker); }
            /// <summary>
            /// Requests sent through SingleRequest are forwarded without being recorded.
            /// </summary>
            public void SingleRequest(Request request, bool useRequestsCompression, double compensation = 0) { _service.SingleRequest(request, useRequestsCompression, compensation); }
            public void ReceiveResponse(string requestId, string response, string error) { _service.ReceiveResponse(requestId, response, error); }

            public void PackageRequest(Request request)
            {
                // The text is recorded before forwarding, so it stays in the list even if the
                // wrapped service throws.
                Sent.Add(request.RequestText);
                _service.PackageRequest(request);
            }
        }
    }
}
