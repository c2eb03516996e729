using System.Linq;
using Assets.game.views;
using Assets.game.views.Field;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The new player's tutorial (tutorial.md (a)): data/player.json has tutorial "1" available at its first trigger,
    /// whose steps (data/references/tutorials_view.json) are TutorialDirector's tutorial_0 actions. The comics come in
    /// the bundle "comix1-3" (type "bundle", data/bundles/comix1-3) that the start-up loader downloads. The tutorial
    /// battles tut_0 and tut_1 of zone 0 are won by one swap next to their tower (cell 51 to 50); at the first move
    /// only cells 50 and 51 may move (tutorial_unlock_cells).
    /// </summary>
    public class TutorialJobTests
    {
        [Fact]
        public void FirstComic_ContinueOpensTheFirstBattle_ItsSwapWinsIt_CompleteBattleAndTheNextComic()
        {
            using (var session = Session.Start())
            {
                Assert.Contains("game server: bundle comix1-3 sent", session.Started);
                Assert.IsType<UiTutorialScreenView>(session.StateManager.Display.CurrentScreen);
                Assert.Equal("UIComix_1", session.StateManager.Display.CurrentComix.Id);

                session.Type("wait 3");
                session.Type("tap comix_next_button(Clone)");
                var output = session.Type("wait 5");
                Assert.Contains("screen UIPvEScreenView initialised", output);
                Assert.Contains("command begin_battle {\"pve_map\":\"0\",\"zone\":\"0\",\"battle\":\"tut_0\"}", output);

                // A swap that the step does not ask for is refused.
                var field = Object.FindObjectOfType<FieldView>();
                session.Type("drag cell:58 0 -40");
                session.Type("wait 1");
                Assert.Equal(0, field.Model.SpentSteps);

                session.Type("drag cell:51 -40 0");
                output = session.Type("wait 10") + session.Type("wait 5");
                Assert.Contains("command complete_battle", output);
                Assert.Contains("\"battle\":\"tut_0\"", output);
                Assert.True(session.StateManager.Player.PveMaps["0"].Zones["0"].Battles["tut_0"].Score > 0);
                Assert.IsType<UiTutorialScreenView>(session.StateManager.Display.CurrentScreen);
                Assert.Equal("UIComix_2", session.StateManager.Display.CurrentComix.Id);

                session.Type("tap comix_next_button(Clone)");
                Assert.Contains("command begin_battle {\"pve_map\":\"0\",\"zone\":\"0\",\"battle\":\"tut_1\"}", session.Type("wait 5"));
            }
        }
    }
}
