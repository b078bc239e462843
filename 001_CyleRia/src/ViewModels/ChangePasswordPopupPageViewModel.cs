/*
 * Lets the user change their password from a popup. AcceptCommand first compares the entered
 * current password with the one the data manager holds, then runs the new password and its
 * confirmation through PasswordValidator. Only then does it call the data manager to change the
 * password, storing the new one and closing the popup on success. The data manager is resolved
 * from the application's container in the constructor, and the navigation lifecycle methods do
 * nothing.
 */
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Validators;
using Acr.UserDialogs;

namespace CyleRia.ViewModels
{
    public class ChangePasswordPopupPageViewModel : BindableBase, INavigationAware, INavigatedAware, IInitialize
    {
        #region -- Public properties --

        public string OldPassword
        {
            get => _oldPassword;
            set => SetProperty(ref _oldPassword, value);
        }

        public string NewPassword
        {
            get => _newPassword;
            set => SetProperty(ref _newPassword, value);
        }

        public string NewPasswordConfirmation
        {
            get => _newPasswordConfirmation;
            set => SetProperty(ref _newPasswordConfirmation, value);
        }

        public ICommand AcceptCommand
        {
            get => new SingleExecutionCommand(async () =>
            {
                // This check is made locally against the stored password, before any server call.
                if (_dataManager.Password != OldPassword)
                {
                    UserDialogs.Instance.Alert("Current Password is incorrect");
                    return;
                }

                if (!PasswordValidator.ValidatePassword(NewPassword, NewPasswordConfirmation))
                {
                    return;
                }

                UserDialogs.Instance.ShowLoading();
                var response = await _dataManager.ChangePassword(OldPassword, NewPassword);
                UserDialogs.Instance.HideLoading();

                // On failure the popup stays open and the stored password is left unchanged.
                if (response)
                {
                    _dataManager.Password = NewPassword;
                    await _navigationService.ClosePopup();
                }
            });
        }

        #endregion

        #region -- Private helpers --

        private string _oldPassword;
        private string _newPassword;
        private string _newPasswordConfirmation;

        private readonly INavigationService _navigationService;
        private readonly IDataManager _dataManager;

        #endregion

        public ChangePasswordPopupPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // _dataManager stays null when the current application is not App or the container
            // does not return an IDataManager.
            if (Application.Current is App app)
            {
                if (app.Container.Resolve(typeof(IDataManager)) is IDataManager dataManager)
                {
                    _dataManager = dataManager;
                }
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
        }
    }
}
