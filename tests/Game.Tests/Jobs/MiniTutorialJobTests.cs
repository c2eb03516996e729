using System.Linq;
using Assets.game.views;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Mini tutorials on mini_tutorial_player.json: the returning player whose "presents" mini
    /// tutorial is complete and not yet viewed (mini_tutorials_view: talk mini_tutorial_presents, scenario step
    /// "presents" fading in presents_button, which it marks; presents_clicked unmarks it, presents_closed finishes);
    /// its "rating" mini tutorial is available and waits for a PvP win.
    /// </summary>
    public class MiniTutorialJobTests
    {
        [Fact]
        public void Presents_TalksMarksTheButtonAndFinishesWhenThePresentsClose()
        {
            using (var session = Session.Start("mini_tutorial_player.json"))
            {
                var tutorials = ((UiMainScreenView)session.StateManager.Display.CurrentScreen).MiniTutorialManager;
                // Once no dialog is open: the talk, the viewed flag saved, the button marked.
                session.Type("wait 3");
                Assert.Contains("UIConversations(Clone) \"Your friends have sent you presents! Open them here.\"", session.Type("look"));
                Assert.Contains(session.Server.Commands, c => c.Key == "save_client_data" && c.Value.Contains("\\u0022presents\\u0022:true"));
                Assert.NotNull(Arrow());

                session.Type("tap UIConversations(Clone)");
                Assert.Contains("dialog UIPresents", session.Type("tap 1_presents_button"));
                Assert.Null(Arrow());
                Assert.True(tutorials.HasActiveTutorial());

                session.Type("tap close_button(Clone)");
                Assert.False(tutorials.HasActiveTutorial());
                Assert.Single(session.Server.Commands, c => c.Key == "save_client_data");
            }
        }

        static Object Arrow()
        {
            return Object.FindObjectsOfType<UnityEngine.Transform>().FirstOrDefault(t => t.name == "tutorial_arrow_vertical(Clone)");
        }
    }
}
