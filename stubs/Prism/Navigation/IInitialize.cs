// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Navigation
{
    /// <summary>
    /// Called once on a newly created page's view model, before its first OnNavigatedTo.
    /// </summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }
}
