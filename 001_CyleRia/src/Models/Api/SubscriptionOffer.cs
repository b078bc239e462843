/*
 * One store subscription offer with its regular price, an optional introductory price and a
 * UsesIntroductory flag.
 */
namespace CyleRia.Models.Api
{
    public class SubscriptionOffer
    {
        public string StoreSubscriptionId { get; set; }

        public string DisplayDiscountDesc { get; set; }

        public decimal Price { get; set; }

        public decimal? IntroductoryPrice { get; set; }

        public bool UsesIntroductory { get; set; }
    }
}
