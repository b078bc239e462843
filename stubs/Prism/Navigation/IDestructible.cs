// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Navigation
{
    /// <summary>
    /// Called when the page leaves the navigation for good (popped or replaced).
    /// </summary>
    public interface IDestructible
    {
        void Destroy();
    }
}
