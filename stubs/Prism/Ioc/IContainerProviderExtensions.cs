// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Ioc
{
    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }
    }
}
