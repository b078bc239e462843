// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Navigation
{
    public static class INavigationServiceExtensions
    {
        /// <summary>
        /// The registered names from the root page down to the service's page (for the
        /// application's service, the shown page), e.g. "/Menu/Navigation/Home".
        /// </summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            return ((PageNavigationService)navigationService).GetNavigationUriPath();
        }
    }
}
