/*
 * Runs the virtual player dialog on a player who has finished the tutorial. Fields are typed and a
 * preset is added, then a first start and a clear leave the list empty. Five games are then run
 * and checked against the statistics row, the server's commands and the text appended to the
 * result file.
 */
using System.IO;
using System.Linq;
using Assets.AssetLib.VPlayer;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The virtual player: the developer's dialog that the host holds with the argument
    /// virtual-player, driven by typed input. It appends each run's details to vp_result.txt under the engine's
    /// persistentDataPath, outside the repository; the test puts that file back as it found it.
    /// </summary>
    public class VirtualPlayerJobTests
    {
        [Fact]
        public void APresetZoneBattleAndCount_StartPlaysTheGamesWithoutTheServer_ShowsARowAndWritesTheResult_ClearEmptiesTheList()
        {
            string result = Path.Combine(Application.persistentDataPath, "vp_result.txt");
            // null means no file existed. The old text is kept so that only what this run appends
            // is checked, and so the file can be restored.
            string before = File.Exists(result) ? File.ReadAllText(result) : null;
            try
            {
                using (var session = Session.Start("tutorial_done_player.json"))
                {
                    // Opens the dialog from the host's first screen, with the host's output sent
                    // to TextWriter.Null.
                    Program.HoldVirtualPlayer(Program.FirstScreen(), TextWriter.Null);
                    session.Type("type Zones 0");
                    session.Type("type Battles 00");
                    session.Type("type Complexity boosters");
                    session.Type("tap AddPresetButton");
                    session.Type("type StrategyId empty");
                    session.Type("tap StartButton");
                    // This start and clear come before the count is typed, and the clear leaves
                    // the later start's row as the only one.
                    session.Type("tap ClearButton");
                    session.Type("type GamePlayCount 5");

                    Assert.Contains("dialog UIVirtualPlayer", session.Type("tap StartButton"));
                    var row = Object.FindObjectsOfType<VirtualPlayerStatisticsItem>().Single();
                    Assert.Equal("1", row.Num.text);
                    // The row's wins and fails add up to the five games asked for.
                    Assert.Equal(5, int.Parse(row.Win.text) + int.Parse(row.Fail.text));
                    // No begin_battle reaches the server, so the games are played without it.
                    Assert.DoesNotContain(session.Server.Commands, c => c.Key == "begin_battle");
                    // Substring skips the old length, leaving only this run's text, or all of it
                    // when there was no file before.
                    string written = File.ReadAllText(result).Substring(before == null ? 0 : before.Length);
                    Assert.Contains("Зона: 0, Битва: 0, Комплексити: boosters, Стратегия : empty", written);
                    Assert.Contains("Прогонов: 5", written);

                    session.Type("tap ClearButton");
                    Assert.Empty(Object.FindObjectsOfType<VirtualPlayerStatisticsItem>());
                }
            }
            finally
            {
                if (before == null)
                {
                    File.Delete(result);
                }
                else
                {
                    File.WriteAllText(result, before);
                }
            }
        }
    }
}
