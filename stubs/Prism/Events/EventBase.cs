// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Events
{
    /// <summary>
    /// Base of the events kept by the event aggregator.
    /// </summary>
    public abstract class EventBase
    {
    }
}
