using System.Linq;
using Assets.game.views.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The flotsam and the chests of the PvE map, driven by typed input on the returning
    /// player (data/returning_player.json: 500 gold, 200 crystals, zone 0 scored, the map opening on zone 1). Zone 1
    /// holds two flotsam (data/references/map_flotsam_view.json): the first clears for 50 gold once zone 0's battle 1
    /// is won, the second asks for zone 1's battle 0 first; the chest on the sector's Chests/0 marker opens for 30
    /// gold and gives 10 crystals (chests_view.json). Each goes once: its action's reward sets a static resource that
    /// its requirement asks to be 0.
    /// </summary>
    public class MapJobTests
    {
        [Fact]
        public void Flotsam_TapShowsItsTooltip_ClearingPaysSendsTheActionAndRemovesIt_OneWhoseRequirementFailsShowsTheRequirement()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap map_button(Clone)");
                // The map asks for the friends on its levels; the commands' package follows a second after.
                session.Type("wait 1");
                Assert.Equal(2, Object.FindObjectsOfType<UiFlotsamController>().Length);
                Assert.DoesNotContain("button_Medium_TextPrice", session.Type("look"));

                Assert.Contains("button_Medium_TextPrice(Clone) \"50\"", session.Type("tap Target#1") + session.Type("look"));
                session.Type("tap button_Medium_TextPrice(Clone)");
                session.Type("wait 2");

                Assert.Equal("{\"action\":\"clear_flotsam_0\"}", session.Server.Commands.Last(c => c.Key == "action").Value);
                Assert.Equal(450, session.StateManager.Player.LimitedResources["gold"].Amount);
                var left = Assert.Single(Object.FindObjectsOfType<UiFlotsamController>());
                Assert.Equal("clear_flotsam_1", left.ItemView.ActionId);

                Assert.DoesNotContain("button_Medium_TextPrice", session.Type("tap Target") + session.Type("look"));
                Assert.Equal("Win\nbattle_2\nfirst", left.GetComponentInChildren<RequirementText>().TextLabel.text);

                // Cleared once, it stays away when the map opens again.
                OpenTheMapAgain(session);
                Assert.Equal("clear_flotsam_1", Assert.Single(Object.FindObjectsOfType<UiFlotsamController>()).ItemView.ActionId);
            }
        }

        [Fact]
        public void Chest_TapOpensIt_PaysThePrice_GivesTheReward_AndSendsTheAction()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap map_button(Clone)");
                // The map asks for the friends on its levels; the commands' package follows a second after.
                session.Type("wait 1");
                session.Type("tap Chest_0");
                session.Type("wait 2");

                Assert.Equal("{\"action\":\"open_chest_0\"}", session.Server.Commands.Last(c => c.Key == "action").Value);
                Assert.Equal(470, session.StateManager.Player.LimitedResources["gold"].Amount);
                Assert.Equal(210, session.StateManager.Player.StaticResources["crystals"].Amount);

                // Opened once, it neither opens nor pays again, and the map opened again shows it no more.
                session.Type("tap Chest_0");
                session.Type("wait 2");
                Assert.Single(session.Server.Commands, c => c.Key == "action");
                Assert.Equal(470, session.StateManager.Player.LimitedResources["gold"].Amount);
                Assert.Equal(210, session.StateManager.Player.StaticResources["crystals"].Amount);
                OpenTheMapAgain(session);
                Assert.Empty(Object.FindObjectsOfType<UiChestView>());
            }
        }

        static void OpenTheMapAgain(Session session)
        {
            session.Type("tap home_button(Clone)");
            session.Type("wait 2");
            session.Type("tap map_button(Clone)");
            session.Type("wait 1");
        }
    }
}
