/*
 * Wraps the list of subscription offers returned by the API.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    public class SubscriptionOffersApiModel
    {
        public List<SubscriptionOffer> SubscriptionOfferList { get; set; }
    }
}
