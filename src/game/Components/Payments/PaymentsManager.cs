using System;
using Assets.game.stateManager;
using Billing;

namespace Assets.game.Components.Payments
{
    /// <summary>
    /// Real-money purchases of transactions through the platform store. The transaction id is the
    /// store's product id; BuyItem reports the store's order id, or its error.
    /// </summary>
    public class PaymentsManager
    {
        public void Init(StateManager stateManager)
        {
            InAppStore.Init();
        }

        public string GetItemPrice(string productId)
        {
            return InAppStore.GetPrice(productId);
        }

        public void BuyItem(string productId, Action<string> onSuccess, Action<string> onError)
        {
            InAppStore.Purchase(productId, onSuccess, onError);
        }
    }
}
