/*
 * Boots the startup game, buys a townhall on the builder map and checks the whole path: a new
 * building in the collection, crystals paid, the cell taken, one buy_building command sent naming
 * the townhall, and exactly one command completion.
 */
using System.Linq;
using assets.framework.commands;
using Assets.framework.models.buildings;
using Xunit;

namespace Game.Tests.Startup
{
    public class CommandTests
    {
        [Fact]
        public void ABoughtBuildingIsPaidForSentToTheServerAndAnswered()
        {
            using (var game = StartupGame.Boot())
            {
                var completed = 0;
                // Counts command completions, which arrive only as the loop runs, hence RunUntil
                // below.
                game.CommandManager.Event.Attach(game.CommandManager.CommandEvent.complete, (cp, param) => completed++, "test");
                var builderMap = game.StateManager.Player.BuilderMaps["0"];
                var townhall = builderMap.Buildings["townhall"];
                var before = townhall.GetCollection().Count;

                builderMap.Buy(townhall, 0);

                Assert.Equal(before + 1, townhall.GetCollection().Count);
                // 40 is the crystal balance left once the price is paid.
                Assert.Equal(40, game.StateManager.Player.StaticResources["crystals"].Amount);
                Assert.False(builderMap.Cells["0"].Free());
                Assert.True(StartupGame.RunUntil(() => completed == 1));
                // Single also proves that the purchase sent no other command.
                var sent = game.Server.Commands.Single();
                Assert.Equal("buy_building", sent.Key);
                Assert.Contains("\"building\":\"townhall\"", sent.Value);
            }
        }
    }
}
