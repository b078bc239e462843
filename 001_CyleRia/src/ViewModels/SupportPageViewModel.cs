/*
 * Support screen whose only action, ContactCommand, opens the contact page.
 */
using Prism.Navigation;
using System.Windows.Input;
using CyleRia.Extensions;

namespace CyleRia.ViewModels
{
    public class SupportPageViewModel : ViewModelBase
    {
        #region commands
        public ICommand ContactCommand =>
            new SingleExecutionCommand(async () =>
            {
                await NavigationService.NavigateAsync<ContactPageViewModel>();
            });
        #endregion

        public SupportPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
