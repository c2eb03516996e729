using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Achievements (social.md "Achievements"), from the city's achievements button: the quests with
    /// their progress, a done step's reward claimed and the next step shown.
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
                // The second quest's first step is claimed; its second is under way, with no claim button.
                Assert.Contains("AchievementItem_001 \"Veteran\" \"Reach level 3\" \"10\" \"2 / 3\"", look);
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
    }
}
