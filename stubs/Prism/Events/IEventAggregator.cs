// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Events
{
    /// <summary>
    /// Hands out one instance per event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
