/*
 * Backs the account screen: it holds the current user's profile in UserModel and exposes commands
 * that open joining, subscription details, profile editing, password change and user switching.
 * The profile comes in as a navigation parameter or, when none is passed and editing was not
 * cancelled, from the data manager's GetUserInfo behind a loading indicator. Edits come back in
 * two ways: on tablets a popup's AcceptAction writes the edited model directly, while other
 * devices navigate to the profile page and any model passed back on return is applied in
 * OnNavigatedTo.
 */
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Views;
using CyleRia.Views.TabletViews.AccountViews;
using Xamarin.Forms;

namespace CyleRia.ViewModels
{
    public class AccountPageViewModel : ViewModelBase
    {
        private readonly IDataManager _dataManager;
        private readonly ITrackerService _trackerService;

        private UserModel _userModel;
        /// <summary>
        /// Set through SetProperty so bound views see each replacement, whether the model was
        /// loaded, passed in or accepted from the popup.
        /// </summary>
        public UserModel UserModel
        {
            get { return _userModel; }
            set { SetProperty(ref _userModel, value); }
        }

        #region --- Commands ---

        public SingleExecutionCommand JoinCommand => new SingleExecutionCommand(async () =>
        {
            await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, JoinPageViewModel>();
        });

        public ICommand DetailsCommand => new SingleExecutionCommand(async () =>
        {
            await NavigationService.NavigateAsync<SubscriptionDetailsPageViewModel>();
        });

        public ICommand EditCommand => new SingleExecutionCommand(async () =>
        {
            // Tablets edit in a popup instead of a page, so the profile view model is built and
            // initialized here by hand with the same services and parameter key that navigation
            // would supply.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                var vm = new ProfilePageViewModel(NavigationService, UserDialogs.Instance, _dataManager, _trackerService);
                vm.Initialize(new NavigationParameters { { ConstantHelper.UserModelParameter, UserModel } });
                // Accepting replaces UserModel with the edited item before closing the popup;
                // cancelling only closes it, so the shown profile stays as it was.
                vm.AcceptAction = async (item) =>
                {
                    UserModel = item;
                    await PopupNavigation.Instance.PopAsync();
                };
                vm.CancelAction = async () =>
                {
                    await PopupNavigation.Instance.PopAsync();
                };
                await PopupNavigation.Instance.PushAsync(new EditProfilePopupPage(vm));
            }
            else
            {
                await NavigationService.NavigateAsync<ProfilePageViewModel>(new NavigationParameters { { ConstantHelper.UserModelParameter, UserModel } });
            }
        });

        public ICommand ChangePasswordCommand => new SingleExecutionCommand(async () =>
        {
            await NavigationService.ShowPopup<ChangePasswordPopupPageViewModel>(ConstantHelper.ChangePasswordPopupPage);
        });

        public ICommand ChangeUserCommand => new SingleExecutionCommand(async () =>
        {
            // Passes this view model's type so the login page receives where it was opened from.
            await NavigationService.NavigateAsync<LoginPageViewModel>(new NavigationParameters { { ConstantHelper.NavigatedFromParameter, typeof(AccountPageViewModel) } });
        });

        #endregion

        #region --- Constructor ---

        public AccountPageViewModel(INavigationService navigationService, IDataManager dataManager, 
            ITrackerService trackerService) : base(navigationService)
        {
            _dataManager = dataManager;
            _trackerService = trackerService;
        }

        #endregion

        #region --- Overrides ---

        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey(ConstantHelper.UserModelParameter))
            {
                UserModel = parameters[ConstantHelper.UserModelParameter] as UserModel;
            }
            else if (!parameters.ContainsKey(ConstantHelper.CancelEditingProgileParameter))
            {
                // Reached only when neither parameter is present; with a cancel-editing parameter
                // and no user model, nothing is loaded and the current UserModel is kept.
                UserDialogs.Instance.ShowLoading();
                UserModel = await _dataManager.GetUserInfo();
                UserDialogs.Instance.HideLoading();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Unlike Initialize, this never loads from the data manager; it only swaps in a model
            // handed over on navigation.
            if (parameters.ContainsKey(ConstantHelper.UserModelParameter))
            {
                UserModel = parameters[ConstantHelper.UserModelParameter] as UserModel;
            }
        }

        #endregion
    }
}
