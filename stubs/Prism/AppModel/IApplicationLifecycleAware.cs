// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.AppModel
{
    /// <summary>
    /// Implemented by the shown page or its view model to hear the application going to sleep and resuming.
    /// </summary>
    public interface IApplicationLifecycleAware
    {
        void OnResume();

        void OnSleep();
    }
}
