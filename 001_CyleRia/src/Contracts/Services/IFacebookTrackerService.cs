/*
 * Contract for sending named events, and purchase amounts with their currency, to event tracking.
 */
namespace CyleRia.Contracts.Services
{
    public interface IFacebookTrackerService
    {
        void TrackEvent(string eventName);
        void LogPurchase(double purchaseAmount, string currency);
    }
}
