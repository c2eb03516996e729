using System.Linq;
using System.Text.RegularExpressions;
using Assets.game.Components;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The chat on the returning player, whose first screen is the city:
    /// the room's other writers are data/chat.json's, their names and cities data/players'.
    /// </summary>
    public class ChatJobTests
    {
        const string Player = "returning_player.json";

        // The rows of the chat's list by that writer, as look prints them.
        static int Rows(string look, string writer)
        {
            return Regex.Matches(look, "UiJabberChatItem\\(Clone\\)#\\d+ \"\\[" + writer + "\\] : ").Count;
        }

        [Fact]
        public void AtStart_TheChatJoinsItsRoomAndTheCityButtonShowsAnotherWritersMessage()
        {
            using (var session = Session.Start(Player))
            {
                Assert.True(session.StateManager.Display.JabberChatManager.IsConnected);

                // The manager passes the newest message of another writer on every 15 seconds.
                var look = session.Type("wait 15") + session.Type("look");
                Assert.Matches("JabberChatButton\\(Clone\\) \"\\[(Gorm|Aiyana)\\] :", look);
            }
        }

        [Fact]
        public void ChatButton_OpensTheDialogListingTheRoomsMessages()
        {
            using (var session = Session.Start(Player))
            {
                session.Type("wait 2");
                Assert.Contains("dialog UiJabberChatDialog", session.Type("tap JabberChatButton(Clone)"));

                var look = session.Type("look");
                Assert.Contains("\"[Gorm] : Hello, chiefs!\"", look);
                Assert.Contains("\"[Aiyana] : Who is up for a battle?\"", look);
            }
        }

        [Fact]
        public void TypedMessage_ComesBackAsThePlayersOwnWithListedWordsStarred()
        {
            using (var session = Session.Start(Player))
            {
                session.Type("tap JabberChatButton(Clone)");
                session.Type("type Input hello there\\n");
                session.Type("type Input Darn it, blast!\\n");

                var look = session.Type("look");
                Assert.Contains("\"[Oona] : hello there\"", look);
                // bad_languages_view lists "darn" and "blast": matched in any case, starred letter by letter.
                Assert.Contains("\"[Oona] : **** it, *****!\"", look);
                var own = session.StateManager.Display.JabberChatManager.Dialog.ItemsTable.GetComponentsInChildren<UILabel>()
                    .Where(l => l.text.StartsWith("[Oona]")).ToList();
                Assert.Equal(2, own.Count);
                Assert.All(own, l => Assert.Equal(new Color(1, 0.85f, 0.3f, 1), l.color));
            }
        }

        [Fact]
        public void MutedWriter_WritesNoMoreIntoTheList()
        {
            using (var session = Session.Start(Player))
            {
                session.Type("wait 2");
                session.Type("tap JabberChatButton(Clone)");
                session.Type("tap UiJabberChatItem(Clone)#1");
                session.Type("tap ItemsPanel/Visit/VisitRoot/MuteButtonPlacer");
                var before = session.Type("look");

                // Both write again every 10 seconds.
                var after = session.Type("wait 10") + session.Type("look");
                Assert.Equal(Rows(before, "Gorm"), Rows(after, "Gorm"));
                Assert.True(Rows(after, "Aiyana") > Rows(before, "Aiyana"));

                // Sending closes the open menu at once; the row's menu opens and mutes again after it.
                session.Type("tap UiJabberChatItem(Clone)#2");
                session.Type("type Input hi\\n");
                session.Type("tap UiJabberChatItem(Clone)#2");
                session.Type("tap ItemsPanel/Visit/VisitRoot/MuteButtonPlacer");
                var later = session.Type("wait 10") + session.Type("look");
                Assert.Equal(Rows(after, "Aiyana"), Rows(later, "Aiyana"));
            }
        }

        [Fact]
        public void VisitWriter_OpensTheirCity()
        {
            using (var session = Session.Start(Player))
            {
                session.Type("wait 2");
                session.Type("tap JabberChatButton(Clone)");
                session.Type("tap UiJabberChatItem(Clone)#1");
                // The loading dialog shows while the server is asked for the city.
                var shown = session.Type("tap ItemsPanel/Visit/VisitRoot/VisitButtonPlacer") + session.Type("wait 2");

                Assert.Contains("dialog UILoadingBattleDialog", shown);
                Assert.Contains("\"get_friend_map\" of player 1 (ts=", shown);
                Assert.Contains(" friend=1001) answered", shown);
                Assert.Contains("screen UIFriendScreenView initialised", shown);
                // The chat and the loading dialog are gone.
                Assert.DoesNotContain("dialog", shown.Split('\n').Last(l => l.StartsWith("screen")));
                var look = session.Type("wait 2") + session.Type("look");
                // data/players/1001.json: rating 140, two houses.
                Assert.Contains("UiStaticResourceNBView(Clone) \"140\"", look);
                Assert.Contains("builder_cell_23/BuildingPlace/building_house(Clone)/Tilt/house", look);
                Assert.Equal("Gorm", Object.FindObjectOfType<UiFriendInfoView>().UserNameLabel.text);
            }
        }
    }
}
