// Stands in for the platform store's in-app purchase plug-in (product prices and the purchase
// dialog). There is no store here: no product has a price, and every purchase comes back unpaid,
// unless a test itself has marked the product as paid with SetPaid.
using System;
using System.Collections.Generic;

namespace Billing
{
    public static class InAppStore
    {
        private static readonly HashSet<string> _paid = new HashSet<string>();
        private static int _lastOrder;

        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }

        /// <summary>
        /// The price as the store would show it; empty, since the stand-in sells nothing.
        /// </summary>
        public static string GetPrice(string productId)
        {
            return string.Empty;
        }

        public static void Purchase(string productId, Action<string> onPurchased, Action<string> onFailed)
        {
            if (!IsInitialized || !_paid.Contains(productId))
            {
                if (onFailed != null)
                {
                    onFailed("unpaid");
                }
                return;
            }

            _paid.Remove(productId);
            if (onPurchased != null)
            {
                onPurchased((++_lastOrder).ToString());
            }
        }

        /// <summary>
        /// For tests only: the next purchase of this product completes as paid.
        /// </summary>
        public static void SetPaid(string productId)
        {
            _paid.Add(productId);
        }
    }
}
