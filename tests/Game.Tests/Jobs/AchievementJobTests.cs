using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Achievements, from the city's achievements button: the quests with
    /// their progress, a done step's reward claimed and the next step shown; a step done in play.
    /// </summary>
    public class AchievementJobTests
    {
        [Fact]
        public void AchievementsButton_ListsTheQuests_AndClaimingADoneStepGivesItsRewardAndShowsTheNext()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // One step is ready to claim: the button says so.
                Assert.Contains("2_achievements_button \"1\"", session.Type("look"));
                Assert.Contains("dialog UIAchievementsView", session.Type("tap 2_achievements_button"));
                var look = session.Type("look");
                Assert.Contains("AchievementItem_000 \"Treasurer\" \"Have 100 crystals\" \"5\" \"100 / 100\"", look);
                // The gold quest's first step is under way; the experience quest's first step is claimed and its
                // second under way: neither has a claim button.
                Assert.Contains("AchievementItem_001 \"Gold digger\" \"Have 520 gold\" \"5\" \"500 / 520\"", look);
                Assert.Contains("AchievementItem_002 \"Veteran\" \"Reach level 3\" \"10\" \"2 / 3\"", look);
                Assert.Single(Regex.Matches(look, "GetAwardButtonPlacer/button_Medium_TextPrice\\(Clone\\) \"Claim\""));

                session.Type("tap GetAwardButtonPlacer/button_Medium_TextPrice(Clone)");
                Assert.Equal(205, session.StateManager.Player.StaticResources["crystals"].Amount);
                session.Type("wait 2");
                Assert.Contains(session.Server.Commands, c => c.Key == "achievement_complete" && c.Value == "{\"quest\":\"collect_crystals\",\"trigger\":\"0\"}");
                look = session.Type("look");
                // Figures group their thousands with a thin space.
                Assert.Contains("AchievementItem_000 \"Treasurer\" \"Have 1000 crystals\" \"10\" \"205 / 1\u2009000\"", look);
                Assert.DoesNotContain("GetAwardButtonPlacer", look);
                Assert.Contains("UiStaticResourceView(Clone) \"205\"", look);
                Assert.DoesNotContain("2_achievements_button \"", look);
            }
        }

        [Fact]
        public void AStepDoneInPlay_ShowsAchievementUnlockedOnTheScreen()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                Assert.Null(Object.FindObjectOfType<UiAchievementUnlockedView>());
                // Collecting the mine's gold takes the player from 500 to 540 gold, past the gold quest's 520.
                session.Type("tap cell:35");
                var unlocked = Object.FindObjectOfType<UiAchievementUnlockedView>();
                Assert.Equal("Gold digger", unlocked.NameLabel.text);
                Assert.Same(session.StateManager.Display.CurrentScreen.gameObject, unlocked.transform.parent.gameObject);
                Assert.Contains("2_achievements_button \"2\"", session.Type("look"));

                // It leaves once its clip has played.
                session.Type("wait 3");
                Assert.Null(Object.FindObjectOfType<UiAchievementUnlockedView>());
            }
        }
    }
}
