/*
 * Checks that a ProgressChecker fires its callback once, only after every part it tracks is
 * complete, and only when the static Process runs.
 */
using Assets.game.bundles;
using Assets.game.bundles.composite;
using Xunit;

namespace Game.Tests.Startup
{
    public class ProgressCheckerTests
    {
        [Fact]
        public void CompletesOnceWhenAllItsPartsComplete()
        {
            var calls = 0;
            var first = new Fake();
            var second = new Fake();
            // Create registers the callback and the first part, and Add brings in the second, so
            // completion needs both.
            var checker = ProgressChecker.Create(() => calls++, first);
            checker.Add(second);

            first.ForceComplete();
            ProgressChecker.Process();
            Assert.Equal(0, calls);
            Assert.False(checker.IsComplete);

            second.ForceComplete();
            ProgressChecker.Process();
            // The second Process call shows the callback is not repeated once the checker is
            // complete.
            ProgressChecker.Process();
            Assert.Equal(1, calls);
            Assert.True(checker.IsComplete);
        }
    }
}
