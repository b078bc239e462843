// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    public static class PrismIocExtensions
    {
        /// <summary>
        /// The Unity container behind the registry.
        /// </summary>
        public static IUnityContainer GetContainer(this IContainerRegistry containerRegistry)
        {
            return ((UnityContainerExtension)containerRegistry).Instance;
        }
    }
}
