/*
 * Checks that a purchase through PaymentsManager reports an error and no order id until the in-app
 * store marks the item paid, and an order id and no error afterwards.
 */
using Billing;
using Xunit;

namespace Game.Tests.Startup
{
    public class PaymentsTests
    {
        [Fact]
        public void APurchaseIsRefusedWhileTheStoreSaysUnpaid()
        {
            using (var game = StartupGame.Boot())
            {
                string order = null;
                string error = null;
                game.StateManager.PaymentsManager.BuyItem("crystals_pack", id => order = id, e => error = e);
                Assert.Null(order);
                Assert.NotNull(error);

                InAppStore.SetPaid("crystals_pack");
                // The error is cleared so that the asserts below judge only the second call.
                error = null;
                game.StateManager.PaymentsManager.BuyItem("crystals_pack", id => order = id, e => error = e);
                Assert.NotNull(order);
                Assert.Null(error);
            }
        }
    }
}
