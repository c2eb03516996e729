using Assets.game.Components;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The rating and the top lists: the world list from the ratings'
    /// "init" with the player's own place, the friends tab, a visit to another player's city, the
    /// friends' scores in the level and victory dialogs and UIUpRating after a first win.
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

        [Fact]
        public void LevelDialog_ItsTopListShowsTheFriendsAroundThePlayer()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap map_button(Clone)");
                session.Type("tap PrevButtonPlacer/next_button(Clone)");
                session.Type("wait 1");
                session.Type("tap MapMarker_0");
                // Battle 0-0: Gorm 900, the player 700, Aiyana 600 (friend_tops "0-0-0"); Bjorn is no friend.
                var look = session.Type("wait 3") + session.Type("look");
                Assert.Contains("top_list_item(Clone)#1 \"Gorm\" \"900\" \"1.\"", look);
                Assert.Contains("top_list_item(Clone)#2 \"" + Name(session) + "\" \"700\" \"2.\"", look);
                Assert.Contains("top_list_item(Clone)#3 \"Aiyana\" \"600\" \"3.\"", look);
                Assert.DoesNotContain("top_list_item(Clone)#4", look);
            }
        }

        [Fact]
        public void FirstWin_TheVictoryTopListMovesThePlayerPastTheFriends_AndUIUpRatingNamesTheOneWhoStoppedThere()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap map_button(Clone)");
                session.Type("tap MapMarker_0");
                session.Type("wait 1");
                session.Type("tap PlayButtonPlacer/button_Large_TextPrice(Clone)");
                session.Type("wait 4");
                session.Type("drag cell:51 -40 0");
                Assert.Contains("dialog UIVictoryDialog", session.Type("wait 10"));
                // Battle 1-0: Gorm 750, Aiyana 400; the player's row rises from last to first.
                var look = session.Type("look");
                Assert.Contains("top_list_item(Clone)#1 \"Gorm\" \"750\" \"2\"", look);
                Assert.Contains("top_list_item(Clone)#2 \"Aiyana\" \"400\" \"3\"", look);
                Assert.Contains("top_list_item(Clone)#3 \"" + Name(session) + "\" \"930\" \"1\"", look);

                // The first continue shows the friend now just below the player; the second leaves.
                session.Type("tap ContinueBigButtonPlacer/button_Large_TextPrice(Clone)");
                Assert.Equal("Gorm", GameObject.Find("BattleRatingView(Clone)/Widget/FriendName").GetComponent<UILabel>().text);
                Assert.Contains("dialog UIUpRating", session.Type("tap ContinueButtonPlacer/button_Medium_TextPrice(Clone)") + session.Type("wait 3"));
                // Aiyana's last battle is 1-0 (friend_tops), the one just won first.
                Assert.Equal("Aiyana is left behind", Object.FindObjectOfType<UiUpRatingController>().OvertakenFriendsLabel.text);

                Assert.Contains("dialog UILevelDialog", session.Type("tap UIUpRating(Clone)/UIDialogBackground(Clone)/CloseButtonPlacer/close_button(Clone)") + session.Type("wait 3"));
            }
        }

        // The player's own name, as the sign-in stand-in gives it.
        static string Name(Session session)
        {
            return session.StateManager.AllUsers.Get(session.StateManager.Service.Uid).SocialInfo.Name;
        }
    }
}
