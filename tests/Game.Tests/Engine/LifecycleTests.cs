/*
 * Runs the engine loop over a walker that carries a NavMeshAgent and a followTransform, to check
 * that the follower finds its agent on start and moves toward the target at the agent's speed.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests.Engine
{
    public class LifecycleTests
    {
        [Fact]
        public void The_games_followTransform_finds_its_agent_in_Start_and_walks_it_toward_the_target()
        {
            EngineLoop.Reset();
            GameObject target = new GameObject("Target");
            target.transform.position = new Vector3(10f, 0f, 0f);
            GameObject walker = new GameObject("Walker");
            NavMeshAgent agent = walker.AddComponent<NavMeshAgent>();
            agent.speed = 6f;
            walker.AddComponent<followTransform>().followObj = target.transform;

            EngineLoop.RunFrames(60);

            // Sixty frames carry the walker 6 units along x, which is one second's worth at a
            // speed of 6.
            Assert.Equal(6f, walker.transform.position.x, 3);
            // Another 45 frames would cover 4.5 units at that rate, more than the 4 that are left,
            // so the walker ends exactly on the target.
            EngineLoop.RunFrames(45);
            Assert.Equal(new Vector3(10f, 0f, 0f), walker.transform.position);
        }
    }
}
