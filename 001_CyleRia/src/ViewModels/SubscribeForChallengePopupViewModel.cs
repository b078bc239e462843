/*
 * Backs a popup that subscribes an email address to a program's challenge. Initialize reads the
 * program id from the navigation parameters and prefills the email from the user's info.
 * AcceptCommand validates the address, calls SubscribeForChallenge with that id and email, and
 * closes the popup only when the call reports success.
 */
using Acr.UserDialogs;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;

namespace CyleRia.ViewModels
{
    public class SubscribeForChallengePopupViewModel : BindableBase,
                                                       INavigationAware,
                                                       IInitialize
    {
        private readonly INavigationService _navigationService;
        private readonly IDataManager _dataManager;
        private readonly IConnectivityService _connectivityService;

        private string _email;
        private int _id;
        private bool _isLoading;

        #region bindable properties
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// Computed from connectivity and IsLoading, and neither of them raises a change for it, so
        /// Initialize raises it by hand once loading ends.
        /// </summary>
        public bool IsAcceptButtonEnabled => _connectivityService.IsConnected && !IsLoading;
        #endregion

        #region commands
        public ICommand AcceptCommand =>
            new SingleExecutionCommand(async () =>
            {
                // An invalid address stops here with an alert and no server call.
                if (!Email.IsValidEmail())
                {
                    UserDialogs.Instance.Alert("Email is invalid");
                    return;
                }

                UserDialogs.Instance.ShowLoading();
                var success = await _dataManager.SubscribeForChallenge(_id, Email);
                UserDialogs.Instance.HideLoading();

                // On failure the popup stays open with the entered email, leaving the user to
                // accept again or cancel.
                if (success)
                {
                    await _navigationService.ClosePopup();
                }
            });

        public ICommand CancelCommand =>
            new SingleExecutionCommand(async () =>
            {
                await _navigationService.ClosePopup();
            });
        #endregion

        public SubscribeForChallengePopupViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Only the navigation service is injected; the data and connectivity services come
            // from the application's container. Each field is set only if the resolved object
            // implements the expected interface.
            IContainerProvider container = (Application.Current as App)?.Container;
            if (container.Resolve(typeof(IDataManager)) is IDataManager dataManager) _dataManager = dataManager;
            if (container.Resolve(typeof(IConnectivityService)) is IConnectivityService connectivityService) _connectivityService = connectivityService;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public async void Initialize(INavigationParameters parameters)
        {
            // _id keeps its default of 0 when the parameter is missing or is not a ProgramModel.
            if (parameters.ContainsKey(ConstantHelper.ProgramParameter))
            {
                if (parameters[ConstantHelper.ProgramParameter] is Models.Views.ProgramModel program)
                {
                    _id = program.Id;
                }
            }

            IsLoading = true;
            var userInfo = await _dataManager.GetUserInfo();
            // An address the user has already typed is not overwritten by the one from the user
            // info.
            if (userInfo != null && string.IsNullOrWhiteSpace(Email)) Email = userInfo.Email;
            IsLoading = false;
            RaisePropertyChanged(nameof(IsAcceptButtonEnabled));
        }

    }
}
