// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Navigation
{
    /// <summary>
    /// Called on a page's view model when navigation leaves it and when it arrives at it (also on
    /// back navigation, with the same parameters object for both).
    /// </summary>
    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }
}
