// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// PrismApplicationBase with a Unity container.
    /// </summary>
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer)
        {
        }

        internal override UnityContainerExtension CreateContainerExtension()
        {
            return new UnityContainerExtension(new UnityContainer());
        }
    }
}
