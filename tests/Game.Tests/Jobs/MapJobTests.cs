using System.Linq;
using Assets.game.views.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The flotsam and the chests of the PvE map (issue 32, parts 1 and 2), driven by typed input on the returning
    /// player (data/returning_player.json: 500 gold, 200 crystals, zone 0 scored, the map opening on zone 1). Zone 1
    /// holds two flotsam (data/references/map_flotsam_view.json): the first clears for 50 gold once zone 0's battle 1
    /// is won, the second asks for zone 1's battle 0 first; the chest on the sector's Chests/0 marker opens for 30
    /// gold and gives 10 crystals (chests_view.json).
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
            }
        }
    }
}
