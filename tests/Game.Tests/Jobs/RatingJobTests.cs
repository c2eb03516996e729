using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The rating and the top lists (pvp.md "Ratings and top lists"): the world list from the ratings'
    /// "init" with the player's own place, the friends tab, and a visit to another player's city.
    /// </summary>
    public class RatingJobTests
    {
        [Fact]
        public void RatingButton_ShowsTheWorldListWithThePlayersPlace_AndTheFriendsTab()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                Assert.Contains("dialog UIRatingView", session.Type("tap 3_rating_button"));
                // The names come from get_friends_social, asked for on the next ticks.
                var look = session.Type("wait 3") + session.Type("look");
                // data/players: Bjorn 300, Gorm 140, Aiyana 95 on the pvp list; the player has 120.
                Assert.Contains("WorldRatingRecord_00 \"1.\" \"Bjorn\" \"300\"", look);
                Assert.Contains("WorldRatingRecord_01 \"2.\" \"Gorm\" \"140\"", look);
                Assert.Contains("Player \"3.\"", look);
                Assert.Contains("\"120\"\n  WorldRatingRecord_02 \"4.\" \"Aiyana\" \"95\"", look.Replace("\r", string.Empty));

                // The friends: the other players bound to a network; Bjorn is not one.
                look = session.Type("tap FriendsCatBtn") + session.Type("look");
                Assert.DoesNotContain("WorldRatingRecord", look);
                Assert.DoesNotContain("Bjorn", look);
                Assert.Contains("FriendsRatingRecord_00 \"1.\" \"Gorm\" \"140\"", look);
                Assert.Contains("PlayerRatingRecord \"2.\"", look);
                Assert.Contains("FriendsRatingRecord_01 \"3.\" \"Aiyana\" \"95\"", look);

                look = session.Type("tap WorldCatBtn") + session.Type("look");
                Assert.Contains("WorldRatingRecord_00 \"1.\" \"Bjorn\" \"300\"", look);
                Assert.DoesNotContain("FriendsRatingRecord", look);
            }
        }

        [Fact]
        public void AnotherPlayersRow_ItsVisitButtonOpensTheirCity_AndHomeComesBack()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                // The names come on the next ticks; the server takes one call at a time.
                session.Type("tap 3_rating_button");
                // A row's visit button shows once the row is tapped.
                Assert.DoesNotContain("VisitButtonPlacer", session.Type("wait 3") + session.Type("look"));
                Assert.Contains("VisitButtonPlacer/button_Medium_TextPrice(Clone) \"Visit\"", session.Type("tap WorldRatingRecord_00") + session.Type("look"));

                var shown = session.Type("tap VisitButtonPlacer/button_Medium_TextPrice(Clone)") + session.Type("wait 3");
                Assert.Contains("\"get_friend_map\" of player 1 (ts=", shown);
                Assert.Contains(" friend=1003) answered", shown);
                Assert.Contains("screen UIFriendScreenView initialised", shown);
                // data/players/1003.json: Bjorn's city, with his gold mine; the rating dialog is gone.
                var look = session.Type("look");
                Assert.StartsWith("screen UIFriendScreenView initialised\n", look.Replace("\r", string.Empty));
                Assert.Contains("UiStaticResourceNBView(Clone) \"300\"", look);
                Assert.Contains("gold_mine", look);

                Assert.Contains("screen UIMainScreenView initialised", session.Type("tap home_button(Clone)"));
            }
        }
    }
}
