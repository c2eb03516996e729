/*
 * Checks the match-3 rules one at a time on the shipped battle's field, each time through a
 * Match3Battle that drives the map and records the exchange type, the end of the turn and the
 * outcome. Most tests first call PaintQuiet so that the field holds no line. They then paint
 * colours 4 and 5, which the quiet pattern of 0 to 3 never uses, so every painted line stands
 * alone. Where the shipped data lacks a setting, the test writes it into the repository
 * dictionaries before the battle or the step that reads it. SetBonus and Selection place bonus
 * elements and capture the cells those bonuses pick.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using fastJSON;
using Xunit;
using Random = assets.framework.models.randoms.Random;

namespace Game.Tests.Match3
{
    /// <summary>The rules the battle rests on, each on the shipped battle's field.</summary>
    public class Match3RulesTests
    {
        /// <summary>
        /// Boots a new game for every battle, so the bomb test's second battle gets a map of its
        /// own.
        /// </summary>
        private static Match3Battle NewBattle()
        {
            return new Match3Battle(Match3Game.Boot());
        }

        /// <summary>
        /// KeysMassive turns a row and column into a cell id. Row 0 is the top row, as the falling
        /// test relies on.
        /// </summary>
        private static int Cell(Match3Battle battle, int row, int col)
        {
            return battle.Map.KeysMassive[row, col];
        }

        // --- the field's colours

        /// <summary>
        /// The shipped battle's four colours (one placed in its layout, three drawn) are all on the field when
        /// the battle's complexity gives help colours: dropping two would leave two, below the floor of three,
        /// so help keeps all four.
        /// </summary>
        [Fact]
        public void HelpColours_WouldLeaveFewerThanThree_TheFieldKeepsAllFourColours()
        {
            // The shipped complexity "0" gives no help; it is configured as a level would.
            var game = Match3Game.Boot();
            // This must happen before the Match3Battle is built, because its constructor calls
            // SetComplexity("0") and reads this entry then.
            game.Repositories.Get("complexity_view").Dictionary["0"] =
                new Dictionary<string, object> { { "help_enabled", 1 }, { "help_colors_count", 2 } };
            var battle = new Match3Battle(game);

            // Only simple cells are counted, so buildings such as the tower don't add colours of
            // their own.
            var colours = battle.Map.GetAllCells(battle.Map.IsSimple).Select(c => c.Element.FriendId).Distinct();

            Assert.Equal(4, colours.Count());
        }

        // --- matching lines and crosses

        [Fact]
        public void Lines_AreTypedByLength_AndTwoCrossingLinesMakeACross()
        {
            var battle = NewBattle();
            battle.PaintQuiet();
            // Row 0 holds a three, column 7 holds a four in rows 0 to 3, and row 5 holds a five.
            // Column 7 in rows 6 to 8 meets row 8 in columns 5 to 7 at cell (8,7) to form the
            // cross. The quiet cells at (4,7) and (5,7) keep the column's two runs apart.
            battle.Paint(
                "444....5",
                ".......5",
                ".......5",
                ".......5",
                "........",
                "44444...",
                ".......5",
                ".......5",
                ".....555");

            // Lines are collected without being resolved. Sorting their types before the
            // comparison keeps the result independent of the order in which they are found.
            var chains = battle.Map.ParsChains(battle.Map.CheckingForChains());

            Assert.Equal(
                new[] { ChainType.Cross, ChainType.Five, ChainType.Four, ChainType.Three },
                chains.Select(c => c.TypeOfChain).OrderByDescending(t => t).ToArray());
            // The cross starts with the cell both lines share.
            Assert.Equal(Cell(battle, 8, 7), chains.Single(c => c.TypeOfChain == ChainType.Cross)[0]);
        }

        [Fact]
        public void SwapThatMakesNoLine_IsRefused_AndCostsNothing()
        {
            var battle = NewBattle();
            battle.PaintQuiet();
            var field = battle.Field();
            var steps = battle.Map.Steps;

            // Swapping (0,0) with (0,1) in the quiet pattern turns row 0 into 1,0,2,3,… with no
            // three alike, so type 1 comes back.
            Assert.Equal(1, battle.Swap(Cell(battle, 0, 0), Cell(battle, 0, 1)));

            // The refused swap must leave both the colours and the move count as they were.
            Assert.Equal(field, battle.Field());
            Assert.Equal(steps, battle.Map.Steps);
        }

        // --- falling and refilling

        [Fact]
        public void ClearedLine_TheCellsAboveFall_AndTheCreatorsRefillTheColumn()
        {
            var battle = NewBattle();
            battle.PaintQuiet();
            // Only rows 3 to 5 of column 0 turn to 4. The quiet column below them reads 0,2,0,2,
            // so exactly this vertical three matches.
            battle.Paint(".", ".", ".", "4", "4", "4");
            var above = Enumerable.Range(0, 3).Select(r => battle.Map[Cell(battle, r, 0)].Element.UniqueId).ToList();

            // Resolve runs the matching pass without a move, which is enough to clear a line that
            // was painted rather than swapped in.
            battle.Resolve();

            for (var r = 0; r < 3; r++)
            {
                // The three cleared cells let each element above drop by three rows, from row r to
                // row r+3. The top three rows then hold elements that weren't on the field before.
                Assert.Equal(above[r], battle.Map[Cell(battle, r + 3, 0)].Element.UniqueId);
                Assert.DoesNotContain(battle.Map[Cell(battle, r, 0)].Element.UniqueId, above);
            }
            Assert.DoesNotContain(battle.Map.GetAllCells(), c => c.IsEmpty);
        }

        // --- bonuses

        [Fact]
        public void SwapMakingALineOfFour_LeavesALinedBonusWhereThePlayerMoved()
        {
            var battle = NewBattle();
            battle.PaintQuiet();
            // Row 4 reads 4,4,q,4, with the quiet colour 2 in column 2, and row 5 has a 4 in
            // column 2. Moving that 4 up makes a four in row 4, columns 0 to 3. Column 4 holds
            // quiet colour 0, so the line stops there.
            battle.Paint(".", ".", ".", ".", "44.4", "..4");

            // A swap that made a line comes back as type 2.
            Assert.Equal(2, battle.Swap(Cell(battle, 5, 2), Cell(battle, 4, 2)));

            var bonus = (BonusElementBase)battle.Map[Cell(battle, 4, 2)].Element;
            Assert.Equal("lined", bonus.Type);
            Assert.Equal("4", bonus.FriendId);
            // It strikes along the player's (vertical) move.
            Assert.Equal("v", bonus.Direction);
        }

        [Fact]
        public void Lined_SelectsItsRow()
        {
            var battle = NewBattle();
            var cell = Cell(battle, 3, 5);
            // The bonus has friend id "5" and a horizontal direction. It replaces whatever element
            // stood at (3,5).
            SetBonus(battle, cell, "lined", "h");

            // The cells come from the bUseLined event that fires when the element is activated. If
            // that event doesn't fire, selected stays null.
            var selected = Selection(battle, battle.Map.Match3MapEvent.Match3Cell.Element.bUseLined, cell);

            Assert.Equal(battle.Map.Rows[3].OrderBy(i => i), selected.OrderBy(i => i));
        }

        [Fact]
        public void Bomb_SelectsTheRingAroundIt_AndHitsEachOfItsTilesOnce()
        {
            var battle = NewBattle();
            var cell = Cell(battle, 3, 5);
            SetBonus(battle, cell, "bomb", "h");

            var selected = Selection(battle, battle.Map.Match3MapEvent.Match3Cell.Element.bUseBomb, cell);

            // The ring is the 3×3 block around (3,5), without the bomb's own cell: eight cells.
            var ring = new List<int>();
            for (var r = 2; r <= 4; r++)
                for (var c = 4; c <= 6; c++)
                    if (r != 3 || c != 5) ring.Add(Cell(battle, r, c));
            Assert.Equal(ring.OrderBy(i => i), selected.OrderBy(i => i));

            // Each simple tile of the ring is hit once: one held by a root (configured as a level
            // would) loses the root and stays.
            battle = NewBattle();
            // Replaces the whole "effects" entry of this new battle's repository, so that a root
            // effect can be set below.
            battle.Map.Match3Repository.Dictionary["effects"] = new Dictionary<string, object>
            {
                { "root", new Dictionary<string, object> { { "type", "root" } } }
            };
            var rooted = battle.Map[Cell(battle, 2, 4)].Element;
            rooted.SetEffect("root", battle.Map.Match3Repository.GetNode("effects/root"));
            SetBonus(battle, cell, "bomb", "h");
            // Activating the bomb hits its whole ring, the rooted tile at (2,4) among them.
            battle.Map[cell].ActivateElement();
            // The same instance remains, with no effect left: the single hit spent itself on the
            // root.
            Assert.Same(rooted, battle.Map[Cell(battle, 2, 4)].Element);
            Assert.Null(rooted.CurrentEffect);
        }

        [Fact]
        public void Shifting_SwappedWithASimple_TakesEveryElementOfThatColour()
        {
            var battle = NewBattle();
            battle.PaintQuiet();
            SetBonus(battle, Cell(battle, 3, 5), "shifting", "h");
            // In the quiet pattern, (3,4) has colour (4+2)%4 = 2. That is the colour the shifting
            // bonus is swapped with.
            var colour = battle.Map[Cell(battle, 3, 4)].Element.FriendId;
            // The ids are taken before the swap. New elements of the same colour dropping in later
            // therefore don't count against the check.
            var targets = battle.Map.GetAllCells(c => battle.Map.IsFriendOf(c, colour)).Select(c => c.Element.UniqueId).ToList();

            // The test expects type 3 for a swap with the shifting bonus, not type 2 as for an
            // ordinary line.
            Assert.Equal(3, battle.Swap(Cell(battle, 3, 4), Cell(battle, 3, 5)));

            Assert.NotEmpty(targets);
            Assert.DoesNotContain(battle.Map.GetAllElements(), e => targets.Contains(e.UniqueId));
        }

        [Fact]
        public void Lined_SwappedWithShifting_TurnsItsColourIntoLinesThatFire()
        {
            // The shipped data has no lined_shifting pair; it is configured as a level would.
            var game = Match3Game.Boot();
            // All three entries are written into the player's repository before the battle is
            // created, so the map sees them from the start.
            var repository = game.Player.Match3Repository.Dictionary;
            ((Dictionary<string, object>)repository["interactions"])["lined_shifting"] =
                new Dictionary<string, object> { { "type", "lined_shifting" } };
            ((Dictionary<string, object>)((Dictionary<string, object>)repository["elements"])["lined"])["interactions"] =
                new List<object> { "lined_shifting" };
            repository["effects"] = new Dictionary<string, object>
            {
                { "lined_shifting_activate", new Dictionary<string, object> { { "type", "lined_shifting_activate" } } }
            };
            var battle = new Match3Battle(game);
            battle.PaintQuiet();
            battle.Paint("5...5", ".", ".", ".", ".", ".", "..5");
            int lined = Cell(battle, 3, 4), shifting = Cell(battle, 3, 5);
            SetBonus(battle, lined, "lined", "h");
            SetBonus(battle, shifting, "shifting", "h");
            var colour = battle.Map.GetAllCells(c => battle.Map.IsFriendOf(c, "5")).Select(c => c.Element.UniqueId).ToList();
            // The count is checked before the swap, so the final assertion rests on real targets.
            Assert.Equal(4, colour.Count);

            Assert.Equal(3, battle.Swap(lined, shifting));

            Assert.DoesNotContain(battle.Map.GetAllElements(), e => colour.Contains(e.UniqueId));
        }

        // --- boosters

        [Fact]
        public void Hammer_ClearsTheChosenCell_AndTheFieldRefills()
        {
            var battle = NewBattle();
            var cell = Cell(battle, 4, 4);
            var element = battle.Map[cell].Element.UniqueId;

            battle.UseBooster("hammer", cell);

            Assert.DoesNotContain(element, battle.Map.GetAllElements().Select(e => e.UniqueId));
            Assert.DoesNotContain(battle.Map.GetAllCells(), c => c.IsEmpty);
        }

        [Fact]
        public void Strike_DamagesTheBuildingItIsAimedAt()
        {
            var battle = NewBattle();
            var tower = Tower(battle);
            var hp = tower.Hp;

            // The strike is aimed at the tower's cell.
            battle.UseBooster("strike", tower.Cell.Id);

            Assert.Equal(hp - 1, tower.Hp);
        }

        // --- tasks and the end of the battle

        [Fact]
        public void MovesRunOut_WithTheTaskUndone_TheBattleIsLost_AndSentAsAFailedBattle()
        {
            var game = Match3Game.Boot();
            var battle = new Match3Battle(game);
            // With a single move left, the next swap is the battle's last.
            battle.Map.Steps = 1;
            // Picks the first available move whose resulting line doesn't touch the tower or any
            // cell that GetCrossLinks gives for it. The tower then takes no damage, and the task
            // stays undone.
            var far = battle.Map.CheckFieldAvailable().First(c =>
                !Match3Battle.ResultCells(c).Any(id => battle.Map[Tower(battle).Cell.Id].GetCrossLinks().Contains(id)));

            battle.Swap(far.CellFrom, far.CellTo);

            Assert.False(battle.Victory);
            Assert.False(battle.Map.Tasks.Single().IsComplete);
            Assert.NotNull(battle.Failed);

            Match3Game.Fail(game, battle.Failed);
            Assert.Contains("fail_battle", Match3Game.SentCommands());
        }

        // --- replay

        [Fact]
        public void GameLog_PlayedBack_ReachesTheSameField()
        {
            var game = Match3Game.Boot();
            // A fixed seed of 7 makes the recorded battle draw the same elements on every run.
            var recorded = new Match3Battle(game, SeededRandom(game, 7));
            // Makes up to three moves, each time the first one available, and stops early if the
            // battle ends.
            for (var i = 0; i < 3 && !recorded.Victory.HasValue; i++)
            {
                var move = recorded.Map.CheckFieldAvailable().First();
                recorded.Swap(move.CellFrom, move.CellTo);
            }

            // The game log is JSON. Its "random" object holds the random's key and state, and its
            // "move" list holds the cell pairs of each swap.
            var log = (Dictionary<string, object>)JSON.Instance.Parse(recorded.Map.GetGamelog());
            // Single also checks that exactly one random was logged.
            var random = ((Dictionary<string, object>)log["random"]).Single();
            // The replayed battle starts from the logged random state instead of a new seed. Its
            // draws therefore match the recorded battle's draws.
            var replayed = new Match3Battle(game, new Random(random.Key,
                game.Repositories.Get("randoms").GetNode(random.Key), new RawNode(random.Value), null, null));
            foreach (Dictionary<string, object> entry in (List<object>)log["move"])
            {
                var cells = (List<object>)entry["move"];
                // Parsed JSON numbers arrive as boxed objects, and Convert turns them into ints
                // whatever numeric type the parser chose.
                replayed.Swap(System.Convert.ToInt32(cells[0]), System.Convert.ToInt32(cells[1]));
            }

            Assert.Equal(recorded.Field(), replayed.Field());
        }

        /// <summary>
        /// Builds the "match3" random from its template in the "randoms" repository, with the state
        /// {"value": seed}.
        /// </summary>
        private static Random SeededRandom(Assets.game.stateManager.StateManager game, int seed)
        {
            return new Random("match3", game.Repositories.Get("randoms").GetNode("match3"),
                new RawNode(new Dictionary<string, object> { { "value", seed } }), null, null);
        }

        private static BuildingElementBase Tower(Match3Battle battle)
        {
            return (BuildingElementBase)battle.Map.GetAllCells(c => battle.Map.IsCompareId(c, "tower")).Single().Element;
        }

        /// <summary>
        /// Puts a bonus element of the given type into the cell, with friend id "5" and the given
        /// direction, using the element's node from the repository.
        /// </summary>
        private static void SetBonus(Match3Battle battle, int cell, string type, string direction)
        {
            battle.Map[cell].SetElement(type, battle.Map.Match3Repository.GetNode("elements/" + type, '/'),
                new RawNode(new Dictionary<string, object> { { "friendId", "5" }, { "direction", direction } }),
                battle.Map);
        }

        private static List<int> Selection(Match3Battle battle, assets.framework.core.events.EventCategory category, int cell)
        {
            List<int> selected = null;
            // The handler has to be attached before activation, because the event fires during
            // ActivateElement.
            battle.Map.Event.Attach(category, (cp, p) => selected = ((ElementTargetParams)p).Cells, "test");
            battle.Map[cell].ActivateElement();
            return selected;
        }
    }
}
