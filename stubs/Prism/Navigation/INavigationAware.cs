// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
namespace Prism.Navigation
{
    public interface INavigationAware : INavigatedAware
    {
    }
}
