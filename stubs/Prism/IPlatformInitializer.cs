// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using Prism.Ioc;

namespace Prism
{
    /// <summary>
    /// Registrations made by the platform head, run before the app's own RegisterTypes.
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
