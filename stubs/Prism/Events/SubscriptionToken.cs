// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Events
{
    /// <summary>
    /// Identifies one subscription; handed back to Unsubscribe.
    /// </summary>
    public sealed class SubscriptionToken
    {
    }
}
