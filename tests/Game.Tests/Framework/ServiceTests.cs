/*
 * Exercises the web service against a LoopbackServer while game frames and timers run. It covers
 * single requests, how failures are handled, and the command manager sending caught commands
 * together as one package. Each request goes to the api base, then the user and auth keys, then
 * the request name. Its success or failure callback writes a line to the test's log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using assets.framework.commands;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.service;
using Assets.framework.models.social_connect;
using Assets.game;
using Assets.game.commands.social_connect;
using Assets.game.Components;
using UnityEngine;
using Xunit;
using Timer = Assets.game.Timer;

namespace Game.Tests.Framework
{
    public class ServiceTests
    {
        private static WebService Service(string url)
        {
            var service = new WebService(new[] {url + "api"}, url + "login/");
            // These two values become the path segments after "api", as in /api/u1/a1/first.
            service.SetAuth("u1", "a1");
            service.SetNetworkChecker(new NetworkChecker());
            return service;
        }

        // Runs game frames (and the timers, as GameLoop does) until done holds, at most the given real time.
        private static bool RunUntil(Func<bool> done, double seconds = 15)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                // Each pass advances game time by a quarter second while only about 20 ms of real
                // time passes. That way both game-time waits and real network replies make
                // progress.
                EngineLoop.Frame(0.25f);
                Timer.Process();
                Thread.Sleep(20);
            }
            // The condition is checked once more, so one that was met on the last pass still
            // counts.
            return done();
        }

        private static Request Call(string text, Dictionary<string, object> value, List<string> log)
        {
            // On success the line carries the reply's "answer", and on failure its "error".
            return new Request(text, value, node => log.Add(text + " ok " + node.GetString("answer")),
                node => log.Add(text + " failed " + node.GetString("error")));
        }

        [Fact]
        public void SingleRequestsGoOutOneAtATimeInTheirOrder()
        {
            GameSetup.Reset();
            var log = new List<string>();
            using (var server = new LoopbackServer(request => "{\"answer\":\"" + request.Split(' ')[1] + "\"}"))
            {
                var service = Service(server.Url);
                service.SingleRequest(Call("first", null, log), false);
                // A request without values goes out as GET, and one with values goes out as POST
                // with a form body. The second request waits for the first, which keeps them in
                // order.
                service.SingleRequest(Call("second", new Dictionary<string, object> {{"x", 1}}, log), false);

                Assert.True(RunUntil(() => log.Count == 2));
                Assert.Equal(new[] {"first ok /api/u1/a1/first", "second ok /api/u1/a1/second"}, log);
                string[] seen = server.Seen();
                Assert.StartsWith("GET /api/u1/a1/first", seen[0]);
                Assert.StartsWith("POST /api/u1/a1/second", seen[1]);
                Assert.Contains("x=1", seen[1]);
            }
        }

        [Fact]
        public void AServerErrorFailsTheRequestWhileMissingItemsAndLostConnectionsAreRetried()
        {
            GameSetup.Reset();
            var log = new List<string>();
            var buyCalls = 0;
            int port = LoopbackServer.FreePort();
            Func<string, string> answer = request =>
            {
                if (request.Contains("/sell"))
                    return "{\"error\":\"denied\"}";
                if (request.Contains("/buy") && ++buyCalls == 1)
                    return "{\"error\":\"missing item\"}";
                return "{\"answer\":\"done\"}";
            };
            var service = Service("http://127.0.0.1:" + port + "/");
            service.SingleRequest(Call("late", null, log), false);

            // The server is down at first: the request stays queued until it comes up.
            RunUntil(() => false, 1.5);
            Assert.Empty(log);
            using (var server = new LoopbackServer(answer, port))
            {
                service.SingleRequest(Call("sell", null, log), false);
                service.SingleRequest(Call("buy", null, log), false);

                Assert.True(RunUntil(() => log.Count == 3));
                // "denied" fails sell at once. The first "missing item" answer to buy is retried
                // and the second call succeeds, which is why there are two buy calls.
                Assert.Equal(new[] {"late ok done", "sell failed denied", "buy ok done"}, log);
                Assert.Equal(2, buyCalls);
            }
        }

        [Fact]
        public void TheCommandManagerSendsTheCaughtCommandsAsOnePackage()
        {
            GameSetup.Reset();
            var user = Fw.Player();
            var social = new SocialConnect(new RawNode(), new SocialConnectEvent(), user);
            user.AddChild("social", social);
            using (var server = new LoopbackServer(request => "{\"result\":\"ok\"}"))
            {
                var manager = new CommandManager(Service(server.Url), user);
                // Each change event on the social model becomes a save_social command carrying the
                // changed key and value.
                new CommandCatcher(manager).Register<SocialConnectChangedCommand>("save_social", social.Event, social.SocialConnectEvent.Changed);
                var completed = new List<string>();
                manager.Event.Attach(manager.CommandEvent.complete, (cp, param) => completed.Add(((CommandParams)param).Message.GetString("result")), "test");

                social.SetName("Ann");
                social.SetDevice("pc");

                Assert.True(RunUntil(() => completed.Count == 2));
                string[] seen = server.Seen();
                // Both commands share one POST to "package", and each gets its own complete event
                // with the server's result.
                Assert.Single(seen);
                Assert.StartsWith("POST /api/u1/a1/package", seen[0]);
                Assert.Contains("[{\"request\":\"save_social\",\"params\":{\"key\":\"name\",\"value\":\"Ann\"}},{\"request\":\"save_social\",\"params\":{\"key\":\"device\",\"value\":\"pc\"}}]", seen[0]);
                Assert.Equal(new[] {"ok", "ok"}, completed);
            }
        }
    }
}
