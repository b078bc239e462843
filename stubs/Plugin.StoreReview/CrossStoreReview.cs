// Stand-in for Plugin.StoreReview (not served here): only the members CyleRia calls.
using System;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    /// <summary>
    /// Prints what the store would be asked; nothing else happens.
    /// </summary>
    public class StoreReviewImplementation
    {
        public void OpenStoreReviewPage(string appId)
        {
            Console.Out.WriteLine($"[store-review] open the store page of {appId}");
        }

        public void RequestReview()
        {
            Console.Out.WriteLine("[store-review] review requested");
        }
    }
}
