/*
 * Gives the phone goal screen its own navigation target while reusing every home page command;
 * opened with the goal parameter, the inherited Initialize skips loading data.
 */
using Prism.Navigation;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Views;

namespace CyleRia.ViewModels
{
    public class GoalPageViewModel : HomePageViewModel
    {
        public GoalPageViewModel(
            INavigationService navigationService,
            IDataManager dataManager,
            IExtendedAppService extendedAppService)
            : base(navigationService, dataManager, extendedAppService)
        {
        }
    }
}
