// Stand-in for Plugin.InAppBilling (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    /// <summary>
    /// A billing stand-in that answers unpaid: no purchases, and a purchase ends as cancelled by
    /// the user. Only a test, calling <see cref="SetPurchases"/> or <see cref="SetNextPurchase"/>
    /// in its own process, makes it answer otherwise.
    /// </summary>
    public class InAppBillingImplementation
    {
        private readonly object _gate = new object();

        private readonly List<InAppBillingPurchase> _purchases = new List<InAppBillingPurchase>();

        private InAppBillingPurchase _nextPurchase;

        public Task<bool> ConnectAsync(ItemType itemType)
        {
            Console.Out.WriteLine($"[billing] connect: {itemType}");
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            Console.Out.WriteLine("[billing] disconnect");
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (_gate)
            {
                Console.Out.WriteLine($"[billing] purchases of {itemType}: {_purchases.Count}");
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(_purchases.ToArray());
            }
        }

        /// <summary>
        /// Returns the purchase a test set with <see cref="SetNextPurchase"/> (once) and keeps it
        /// among the purchases; otherwise the user cancels.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            InAppBillingPurchase purchase;
            lock (_gate)
            {
                purchase = _nextPurchase;
                _nextPurchase = null;
                if (purchase != null)
                {
                    _purchases.Add(purchase);
                }
            }

            if (purchase == null)
            {
                Console.Out.WriteLine($"[billing] purchase {productId}: cancelled by the user");
                return Task.FromException<InAppBillingPurchase>(
                    new InAppBillingPurchaseException(PurchaseError.UserCancelled, "The purchase was cancelled by the user."));
            }

            Console.Out.WriteLine($"[billing] purchase {productId}: {purchase.State}");
            return Task.FromResult(purchase);
        }

        /// <summary>
        /// For tests: the purchases GetPurchasesAsync returns from now on.
        /// </summary>
        public void SetPurchases(params InAppBillingPurchase[] purchases)
        {
            lock (_gate)
            {
                _purchases.Clear();
                _purchases.AddRange(purchases ?? new InAppBillingPurchase[0]);
            }
        }

        /// <summary>
        /// For tests: the result of the next PurchaseAsync (null restores the cancel).
        /// </summary>
        public void SetNextPurchase(InAppBillingPurchase purchase)
        {
            lock (_gate)
            {
                _nextPurchase = purchase;
            }
        }
    }
}
