/*
 * Plays the PvE map and its battles end to end through a typed-input session. Each test starts the
 * game from returning_player.json, types taps, drags and waits, and then checks several results:
 * the open dialog or screen, the field model, the player's resources and the JSON of the last
 * command sent to the server. StartBattle and Lose bring a session to a running or a lost battle,
 * and most tests share them. Command, Param and Sector read the results back. Each session is
 * disposed at the end of its own test, but within a test every check depends on the exact order of
 * the typed steps before it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.game.Components;
using Assets.game.views;
using Assets.game.views.Dialogs;
using Assets.game.views.Field;
using Assets.game.views.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The PvE map and the match-3 battle, driven by typed input on the returning player
    /// (data/returning_player.json): zone 0 scored (battle 0: 700, battle 1: 350), so the map opens on zone 1, whose
    /// battle 0 is open and battle 1 locked; one heart of energy, 200 crystals, one hammer booster. Battle 0 of zone 1
    /// is won by one swap next to its tower (cell 51 to 50); battle 1 of zone 0 has two moves, two prepared red lines
    /// (cell 58 and cell 63 each one down), the tutorial's red cross (cell 34 to 35) and the hammer, strike and
    /// extra-moves boosters.
    /// </summary>
    public class PveJobTests
    {
        /// <summary>
        /// The map dialog's play button. It starts the battle whose dialog is open, so a marker
        /// must have been tapped and its dialog given time to open first.
        /// </summary>
        const string Play = "tap PlayButtonPlacer/button_Large_TextPrice(Clone)";

        [Fact]
        public void MarkerTap_OpensTheLevelDialogWithTheBattlesTasksAndStars_ALockedBattleShowsItsRequirement()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap map_button(Clone)");
                // Battle 1 of zone 1 is locked, so this tap opens no dialog and the marker shows
                // its requirement text instead.
                session.Type("tap MapMarker_1");
                Assert.Null(session.StateManager.Display.CurrentDialog);
                var requirement = GameObject.Find("MapMarker_1").GetComponentInChildren<RequirementText>();
                Assert.False(string.IsNullOrEmpty(requirement.TextLabel.text));

                // The map opens on zone 1. The previous-zone button and a one-second wait bring up
                // zone 0, whose battle 0 is scored.
                session.Type("tap PrevButtonPlacer/next_button(Clone)");
                session.Type("wait 1");
                session.Type("tap MapMarker_0");
                // A dialog's appearance is read from the wait's output, as a line naming it.
                Assert.Contains("dialog UILevelDialog", session.Type("wait 1"));
                var dialog = Assert.IsType<UiDetailedLevelDialog>(session.StateManager.Display.CurrentDialog);
                // Param reads the battle the dialog was opened with from the view's non-public
                // parameters.
                Assert.Equal("0", Param<PveBattle>(dialog, "battle").Id);
                // The battle's task appears as a tower element inside the start target view.
                Assert.NotNull(dialog.TargetTable.GetComponentInChildren<UiStartTargetView>().transform.Find("Task/TaskPlacer/element_tower(Clone)"));
                // 700 points: two of the three stars (300, 600, 900).
                Assert.False(dialog.Stars[1].GetBool("Inactive"));
                // Stars are indexed from 0, so index 1 is the second star and index 2 the third.
                // An Inactive flag that is false means the star was earned.
                Assert.True(dialog.Stars[2].GetBool("Inactive"));
            }
        }

        [Fact]
        public void Play_OpensTheBattle_AndSendsBeginBattle()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // Zone 1 is where the map opens, so StartBattle taps no zone button for it.
                var output = StartBattle(session, "1", "0");

                Assert.Contains("screen UIPvEScreenView initialised", output);
                // The last begin_battle command carries the map, zone and battle ids as strings.
                Assert.Equal("{\"pve_map\":\"0\",\"zone\":\"1\",\"battle\":\"0\"}", Command(session, "begin_battle"));
                var field = Object.FindObjectOfType<FieldView>();
                // The field of zone 1 battle 0 has 72 cells, with the task's tower at cell 67 and
                // three moves to reach it.
                Assert.Equal(72, field.Cells.Count);
                Assert.Equal("tower", field.Model[67].Element.Id);
                Assert.Equal(3, field.Model.Steps);
                // The fail price is paid on a loss: the heart is still there.
                Assert.Equal(1, session.StateManager.Player.RenewableResources["pve_energy"].Amount);
            }
        }

        [Fact]
        public void Swap_TheLineFallsAndTheColumnsRefill_AMoveIsSpent_AndTheTaskFills()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartBattle(session, "0", "1");
                var map = Object.FindObjectOfType<FieldView>().Model;
                // UniqueId follows the element rather than the cell, so it shows whether the
                // swapped element has left the field.
                var moved = map[58].Element.UniqueId;

                // Drags cell 58 by 0 across and -40 down, which moves its element one cell down
                // onto the prepared red line.
                session.Type("drag cell:58 0 -40");
                session.Type("wait 1");

                // The battle starts with two moves, and this swap leaves one.
                Assert.Equal(1, map.Steps);
                // Only a lower bound is checked: the line counts at least three toward the single
                // task.
                Assert.True(map.Tasks.Single().Amount >= 3);
                Assert.DoesNotContain(map.GetAllElements(), e => e.UniqueId == moved);
                // Within the one-second wait the columns have refilled, so no cell is left empty.
                Assert.DoesNotContain(map.GetAllCells(), c => c.IsEmpty);
            }
        }

        [Fact]
        public void Booster_UsedOnACellAndConfirmed_WithNoneInStockTheShopOpensAndSells()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartBattle(session, "0", "1");
                var map = Object.FindObjectOfType<FieldView>().Model;
                // Remembers the element on cell 20 so the test can see that the hammer replaced
                // it.
                var target = map[20].Element.UniqueId;

                // The first booster cell is the hammer. Tapping it, then a cell, then confirming
                // applies it to that cell.
                session.Type("tap UiBoosterCellView_000/Panel/Widget");
                session.Type("tap cell:20");
                session.Type("tap ConfirmButton");
                session.Type("wait 2");

                // Using a booster sends an action command named after it.
                Assert.Equal("{\"action\":\"use_hammer\"}", Command(session, "action"));
                // The single hammer in stock is spent, going from 1 to 0.
                Assert.Equal(0, session.StateManager.Player.StaticResources["booster_hammer"].Amount);
                Assert.NotEqual(target, map[20].Element.UniqueId);
                // Steps are still 2, so the hammer costs no move.
                Assert.Equal(2, map.Steps);

                // The second booster cell is the strike, of which the player has none. Tapping it
                // opens the booster shop instead of arming it.
                Assert.Contains("dialog UIBoosterShopView", session.Type("tap UiBoosterCellView_001/Panel/Widget"));
                session.Type("tap Button1Placer/button_Medium_TextPrice(Clone)");
                session.Type("wait 2");
                Assert.Equal("{\"action\":\"buy_strike\"}", Command(session, "action"));
                Assert.Equal(1, session.StateManager.Player.StaticResources["booster_strike"].Amount);
                // The strike costs 5 crystals, so crystals go from 200 to 195.
                Assert.Equal(195, session.StateManager.Player.StaticResources["crystals"].Amount);
            }
        }

        [Fact]
        public void Win_SendsCompleteBattle_ShowsTheVictory_AndTheMapOpensTheNextLevel()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartBattle(session, "1", "0");
                // Drags cell 51 by -40 across, one cell left onto cell 50, next to the tower.
                session.Type("drag cell:51 -40 0");
                // The moves left turn into lines that fire, then the win is counted.
                Assert.Contains("dialog UIVictoryDialog", session.Type("wait 10"));

                // By the time the victory dialog shows, the score is stored on the player's record
                // for zone 1 battle 0.
                var battle = session.StateManager.Player.PveMaps["0"].Zones["1"].Battles["0"];
                Assert.True(battle.Score > 0);
                // The score is read back from the player rather than fixed, so only the zone,
                // battle and score part of the command is matched.
                Assert.Contains("\"zone\":\"1\",\"battle\":\"0\",\"score\":" + battle.Score + ",", Command(session, "complete_battle"));

                session.Type("tap ContinueBigButtonPlacer/button_Large_TextPrice(Clone)");
                // The player passed friends (RatingJobTests): the second continue leaves, and the friend
                // left behind on this battle is shown before the next level.
                session.Type("tap ContinueButtonPlacer/button_Medium_TextPrice(Clone)");
                session.Type("wait 3");
                // Closes the rating dialog shown after the second continue, which lets the map's
                // level dialog open.
                session.Type("tap UIUpRating(Clone)/UIDialogBackground(Clone)/CloseButtonPlacer/close_button(Clone)");
                Assert.Contains("dialog UILevelDialog", session.Type("wait 3"));
                Assert.IsType<UiMapScreenView>(session.StateManager.Display.CurrentScreen);
                // The map comes back with a dialog for battle 1 of zone 1, the next level.
                Assert.Equal("1", Param<PveBattle>(session.StateManager.Display.CurrentDialog, "battle").Id);
                // Battle 1's requirement now passes, whereas before the win the marker test found
                // it locked.
                Assert.True(session.StateManager.Player.PveMaps["0"].Zones["1"].Battles["1"].Requirement.Check());
            }
        }

        [Fact]
        public void Lose_QuitAndConfirm_SendsFailBattle_AndRetryWithTheHeartSpentOpensTheEnergyDialog()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // Lose quits zone 0 battle 1 after one swap, and the output of its last wait names
                // the loss dialog.
                Assert.Contains("dialog UILooseDialog", Lose(session));
                Assert.Equal("{\"pve_map\":\"0\",\"zone\":\"0\",\"battle\":\"1\",\"fuuu_factor\":-1,\"seed\":0}", Command(session, "fail_battle"));
                // The loss costs the only heart, so energy goes from 1 to 0.
                Assert.Equal(0, session.StateManager.Player.RenewableResources["pve_energy"].Amount);

                // With no energy left, retry opens the energy dialog instead of starting the
                // battle.
                Assert.Contains("dialog UIPveEnergyDialog", session.Type("tap RetryButtonPlacer/button_Medium_TextPrice(Clone)"));
                // Only the first begin_battle was ever sent, so the retry did not reach the
                // server.
                Assert.Single(session.Server.Commands, c => c.Key == "begin_battle");
            }
        }

        [Fact]
        public void MovesRunOut_TheFailStripSellsExtraMoves()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                StartBattle(session, "0", "1");
                // The battle has two moves. The first swap spends one, and the second swap spends
                // the last.
                session.Type("drag cell:58 0 -40");
                session.Type("wait 1");
                session.Type("drag cell:63 0 -40");
                // With no moves left, the fail strip opens rather than the loss dialog.
                Assert.Contains("dialog UILevelFailStripDialog", session.Type("wait 2"));

                // The strip's continue button buys moves for crystals.
                session.Type("tap ContinueButtonPlace/button_Medium_TextPrice(Clone)");
                session.Type("wait 2");
                Assert.Equal("{\"action\":\"buy_moves\"}", Command(session, "action"));
                // Moves go from 0 to 5, and crystals from 200 to 190, a price of 10.
                Assert.Equal(5, Object.FindObjectOfType<FieldView>().Model.Steps);
                Assert.Equal(190, session.StateManager.Player.StaticResources["crystals"].Amount);
                // Buying moves keeps the battle going, so no fail_battle is sent.
                Assert.DoesNotContain(session.Server.Commands, c => c.Key == "fail_battle");
            }
        }

        [Fact]
        public void EnergyDialog_BuysEnergyForCrystals_AndRetryStartsTheBattleAgain()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                Lose(session);
                // After the loss, with no energy, retry opens the energy dialog whose buy button
                // is tapped next.
                session.Type("tap RetryButtonPlacer/button_Medium_TextPrice(Clone)");

                session.Type("tap BuyButtonPlacer/button_Medium_TextPrice(Clone)");
                session.Type("wait 2");
                Assert.Equal("{\"action\":\"buy_energy\"}", Command(session, "action"));
                // Energy is set to 5 for 10 crystals, so crystals go from 200 to 190.
                Assert.Equal(5, session.StateManager.Player.RenewableResources["pve_energy"].Amount);
                Assert.Equal(190, session.StateManager.Player.StaticResources["crystals"].Amount);

                session.Type("tap UIPveEnergyDialog(Clone)/UIDialogBackground(Clone)/CloseButtonPlacer/close_button(Clone)");
                session.Type("tap RetryButtonPlacer/button_Medium_TextPrice(Clone)");
                session.Type("wait 3");
                // The second begin_battle is the retry, now that energy is available.
                Assert.Equal(2, session.Server.Commands.Count(c => c.Key == "begin_battle"));
                Assert.IsType<UiPvEScreenView>(session.StateManager.Display.CurrentScreen);
            }
        }

        [Fact]
        public void ZoneButtonsAndTheGlobe_LoadTheOtherZone()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap map_button(Clone)");
                // The map first shows zone 1's sector.
                Assert.Equal("map_sector_1(Clone)", Sector());

                session.Type("tap PrevButtonPlacer/next_button(Clone)");
                session.Type("wait 1");
                Assert.Equal("map_sector_0(Clone)", Sector());
                session.Type("tap NextButtonPlacer/next_button(Clone)");
                session.Type("wait 1");
                Assert.Equal("map_sector_1(Clone)", Sector());

                // Zone 0 is all scored, so the globe is up; its first item is zone 0.
                session.Type("tap Globe");
                session.Type("tap global_map_item(Clone)#1");
                session.Type("wait 1");
                Assert.Equal("map_sector_0(Clone)", Sector());
            }
        }

        /// <summary>
        /// Opens the map and starts a battle by its zone and battle ids. Only zone "0" changes
        /// sector, so any other zone id plays on zone 1, where the map opens. The method returns
        /// the play tap's output plus four seconds of waiting, which includes the screen's
        /// initialisation line.
        /// </summary>
        static string StartBattle(Session session, string zone, string battle)
        {
            session.Type("tap map_button(Clone)");
            if (zone == "0")
            {
                session.Type("tap PrevButtonPlacer/next_button(Clone)");
                session.Type("wait 1");
            }

            session.Type("tap MapMarker_" + battle);
            session.Type("wait 1");
            var output = session.Type(Play);
            // The tasks strip hides after three seconds; the field takes no swap before.
            return output + session.Type("wait 4");
        }

        /// <summary>
        /// Brings a session to the loss dialog of zone 0 battle 1 and returns the output of the
        /// final wait.
        /// </summary>
        static string Lose(Session session)
        {
            StartBattle(session, "0", "1");
            // The quit button shows once the first turn has ended.
            session.Type("drag cell:58 0 -40");
            session.Type("wait 1");
            session.Type("tap quit_button(Clone)");
            // The confirm dialog is reversed: its "no" side quits.
            session.Type("tap NoButtonPlacer/button_Medium_TextPrice(Clone)");
            return session.Type("wait 2");
        }

        static string Sector()
        {
            // FindObjectOfType returns null when no MapRoad exists, so this works only while the
            // map screen is up.
            return Object.FindObjectOfType<MapRoad>().CurrentSector.name;
        }

        static string Command(Session session, string name)
        {
            // Returns the value of the last command with that name. Last throws when none was
            // sent, so a test fails here if the command never went out.
            return session.Server.Commands.Last(c => c.Key == name).Value;
        }

        static T Param<T>(UiView view, string key)
        {
            // Reads the non-public Param field by reflection and casts the entry stored under the
            // key. A missing key throws KeyNotFoundException and a wrong type throws
            // InvalidCastException.
            var param = (Dictionary<string, object>)typeof(UiView).GetField("Param", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
            return (T)param[key];
        }
    }
}
