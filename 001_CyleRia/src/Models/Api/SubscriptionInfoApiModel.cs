using System;

namespace CyleRia.Models.Api
{
    /// <summary>
    /// StoreSubscriptionPayType names the store that sold the subscription (ConstantHelper.Google or
    /// ConstantHelper.Apple); any other value means the website.
    /// </summary>
    public class SubscriptionInfoApiModel
    {
        public string StoreSubscriptionPayType { get; set; }

        public string StoreSubscriptionId { get; set; }

        public string StoreSubscriptionToken { get; set; }

        public string SubscriptionName { get; set; }

        public string SubscriptionStatusMessage { get; set; }

        public DateTime? NextSubcriptionPaymentDueDate { get; set; }
    }
}
