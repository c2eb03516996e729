/*
 * Drives the game timers the way the game loop does, running a frame and then Timer.Process. It
 * checks one-shot and repeating timers, pausing, disposal, and a timer that disposes itself from
 * its own action.
 */
using Assets.game;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
    public class TimerTests
    {
        // Frames of a quarter second, each followed by Timer.Process as GameLoop.Update does.
        private static void Run(float seconds)
        {
            // Steps are 0.25 s while below the given time, so 0.75 s runs three frames and 0.25 s
            // runs one.
            for (float t = 0; t < seconds; t += 0.25f)
            {
                EngineLoop.Frame(0.25f);
                Timer.Process();
            }
        }

        [Fact]
        public void AOneShotTimerFiresOnceAfterItsDelay()
        {
            GameSetup.Reset();
            var calls = 0;
            Timer.Create(1f, () => calls++);

            Run(0.75f);
            Assert.Equal(0, calls);
            Run(0.25f);
            // The fourth frame reaches the 1 s delay.
            Assert.Equal(1, calls);
            Run(3f);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void ARepeatingTimerFiresEveryPeriodKeepsItsTimeWhilePausedAndStopsWhenDisposed()
        {
            GameSetup.Reset();
            var calls = 0;
            var timer = Timer.Create(1f, () => calls++, false);

            Run(2f);
            Assert.Equal(2, calls);
            Run(0.5f);
            timer.Pause();
            Run(5f);
            Assert.Equal(2, calls);
            timer.Resume();
            Run(0.5f);
            // The 0.5 s before the pause plus the 0.5 s after it reach the third full second, so
            // time spent paused does not count.
            Assert.Equal(3, calls);
            timer.Dispose();
            Run(3f);
            Assert.Equal(3, calls);
        }

        [Fact]
        public void ATimerCanDisposeItselfFromItsOwnAction()
        {
            GameSetup.Reset();
            var calls = 0;
            Timer timer = null;
            timer = new Timer(0.5f, () =>
            {
                calls++;
                if (calls == 2)
                {
                    timer.Dispose();
                }
            });

            Run(5f);
            // Calls fall at 0.5 s and 1 s. The second call disposes the timer, and no further call
            // follows.
            Assert.Equal(2, calls);
        }
    }
}
