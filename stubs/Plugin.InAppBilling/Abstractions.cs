// Stand-in for Plugin.InAppBilling (not served here): only the members CyleRia calls.
using System;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        Subscription
    }

    /// <summary>
    /// Only three of the library's states, which also include failed and refunded purchases.
    /// </summary>
    public enum PurchaseState
    {
        Purchased,
        Restored,
        PaymentPending
    }

    public enum PurchaseError
    {
        UserCancelled
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }

        public string ProductId { get; set; }

        public string PurchaseToken { get; set; }

        public PurchaseState State { get; set; }

        public DateTime TransactionDateUtc { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message)
            : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
