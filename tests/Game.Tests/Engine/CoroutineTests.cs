using UnityEngine;
using Xunit;

namespace Game.Tests.Engine
{
    public class CoroutineTests
    {
        [Fact]
        public void The_games_RequirementText_waits_its_seconds_then_fades_one_step_a_frame()
        {
            EngineLoop.Reset();
            GameObject go = new GameObject("Requirement");
            RequirementText text = go.AddComponent<RequirementText>();
            text.TextLabel = go.AddComponent<TextMesh>();
            text.WaitForHideText = 1f;
            text.SpeedHide = 0.25f;

            text.Init("Needs level 5");
            EngineLoop.RunFrames(3, 0.25f);

            Assert.Equal("Needs level 5", text.TextLabel.text);
            Assert.Equal(1f, text.TextLabel.color.a);
            EngineLoop.Frame(0.25f);
            Assert.Equal(0.75f, text.TextLabel.color.a);
            EngineLoop.RunFrames(3, 0.25f);
            Assert.Equal(0f, text.TextLabel.color.a);
        }
    }
}
