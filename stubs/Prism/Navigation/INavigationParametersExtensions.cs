// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Navigation
{
    public static class INavigationParametersExtensions
    {
        /// <summary>
        /// Back for the parameters of a back navigation, otherwise New.
        /// </summary>
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            return (parameters as NavigationParameters)?.Mode ?? NavigationMode.New;
        }
    }
}
