using System.Linq;
using Assets.game.match3.model.elements.behaviours.building;
using Xunit;

namespace Game.Tests.Match3
{
    public class Match3BattleTests
    {
        /// <summary>
        /// The shipped battle: lines are matched as near the tower as the field allows until it falls, which completes
        /// the only task and wins; the win goes to the server as a completed battle.
        /// </summary>
        [Fact]
        public void ShippedBattle_IsWonByBreakingTheTower_AndSentAsACompletedBattle()
        {
            var game = Match3Game.Boot();
            var battle = new Match3Battle(game);
            var map = battle.Map;
            var tower = (BuildingElementBase)map.GetAllCells(c => map.IsCompareId(c, "tower")).Single().Element;
            var towerCell = tower.Cell.Id;
            var steps = map.Steps;

            var moves = 0;
            while (!battle.Victory.HasValue)
            {
                var move = battle.MoveTowards(towerCell);
                var moved = map[move.CellFrom].Element.UniqueId;
                Assert.InRange(battle.Swap(move.CellFrom, move.CellTo), 2, 3);
                moves++;
                // The moved element made the line and left with it; the field is full again.
                Assert.DoesNotContain(moved, map.GetAllElements().Select(e => e.UniqueId));
                Assert.DoesNotContain(map.GetAllCells(), c => c.IsEmpty);
                Assert.Equal(steps - moves, map.Steps);
            }

            Assert.True(battle.Victory);
            Assert.Equal(0, tower.Hp);
            Assert.True(map.Tasks.Single().IsComplete);
            Assert.NotNull(battle.Won);

            Match3Game.Complete(game, battle.Won);
            Assert.Contains("complete_battle", Match3Game.SentCommands());
        }
    }
}
