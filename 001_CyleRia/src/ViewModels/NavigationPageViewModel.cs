/*
 * Adds no behaviour to ViewModelBase; the menu uses its type as the container for its pages.
 */
namespace CyleRia.ViewModels
{
    using Prism.Navigation;

    public class NavigationPageViewModel : ViewModelBase
    {
        public NavigationPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
