/*
 * Collects sign-up details, validates them locally, registers through the data manager, and on
 * success logs in with the same credentials before resetting navigation. Where the user came from
 * and where they should land after login arrive as Type values in OnNavigatedTo. They are kept in
 * two fields and handed on both when switching to the login page and after a successful login.
 * Validation stops at the first failing field and shows one alert for it. A loading dialog opened
 * by Register stays up through the login call and is hidden on every outcome Login handles.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Views;
using CyleRia.Validators;
using Constants = CyleRia.Helpers.ConstantHelper;

namespace CyleRia.ViewModels
{
    public class RegisterPageViewModel : ViewModelBase
    {
        #region Properties

        private readonly IDataManager _dataManager;
        private readonly ITrackerService _trackerService;

        private UserModel _user;

        public UserModel User
        {
            get => _user;

            set => SetProperty(ref _user, value);
        }

        private string _passwordConfirmation;

        public string PasswordConfirmation
        {
            get => _passwordConfirmation;

            set => SetProperty(ref _passwordConfirmation, value);
        }

		/// <summary>
		/// Target page after login. When it is null, Login resets to the home page.
		/// </summary>
		private Type _navigateToType;

		/// <summary>
		/// Origin page type, which picks the route in GoToLoginCommand and whether settings are
		/// reset after login.
		/// </summary>
		private Type _navigateFromType;

		#endregion

		#region Commands

		/// <summary>
		/// Passes both types on so the login page can keep the same origin and target.
		/// </summary>
		public ICommand GoToLoginCommand => new SingleExecutionCommand(async () =>
		{
			NavigationParameters backParameters = new NavigationParameters();
			backParameters.Add(Constants.NavigateToAfterLogin, _navigateToType);
			backParameters.Add(Constants.NavigatedFromParameter, _navigateFromType);

			// From the menu it goes to login through the menu navigation. From the account page it
			// rebuilds the stack under the account page with login added. Any other origin simply
			// goes back with the parameters.
			if (_navigateFromType == typeof(MenuPageViewModel))
			{
				await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, LoginPageViewModel>(backParameters);
			}
			else if (_navigateFromType == typeof(AccountPageViewModel))
			{
				await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, AccountPageViewModel>(
				backParameters, null, false, typeof(LoginPageViewModel).FullName);
			}
			else
			{
				await NavigationService.GoBackAsync(backParameters);
			}

		});

        public ICommand RegisterCommand => new SingleExecutionCommand(async () =>
        {
            await Register();
        });

        #endregion

        #region Constructor

        public RegisterPageViewModel(
            INavigationService navigationService,
            IDataManager dataManager,
            ITrackerService trackerService) : base(navigationService)
        {
            _dataManager = dataManager;
            _trackerService = trackerService;

            // Created here so bindings and Validate always work on a non-null model.
            User = new UserModel();
        }

        #endregion

        #region Lifecycle

		/// <summary>
		/// A missing key leaves the field as it was, and a value that is not a Type becomes null.
		/// </summary>
		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			if (parameters.ContainsKey(ConstantHelper.NavigateToAfterLogin))
			{
				_navigateToType = parameters[ConstantHelper.NavigateToAfterLogin] as Type;
			}

			if (parameters.ContainsKey(ConstantHelper.NavigatedFromParameter))
			{
				_navigateFromType = parameters[ConstantHelper.NavigatedFromParameter] as Type;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The user's answer to the auto-login question is passed straight to the data manager's
		/// Login. A non-blank result counts as success.
		/// </summary>
		private async Task Login()
        {
            var confirmResult = await UserDialogs.Instance.ConfirmAsync("Do you want to log in automatically when you launch the app? If yes your password will be encrypted and stored", null, "Yes", "No");

			var result = await _dataManager.Login(confirmResult, User.Username, User.Password);

			if (!string.IsNullOrWhiteSpace(result))
			{
				await AccessManager.UpdateAccessState();

				UserDialogs.Instance.HideLoading();

				if (_navigateFromType == typeof(AccountPageViewModel))
				{
                    // Settings are reset for the new user only when registration started from the
                    // account page.
                    Settings.NewUserReset();
				}

				NavigationParameters parameters = new NavigationParameters();
				// The origin is sent as the class name string, not as a Type like the values this
				// page receives.
				parameters.Add(Constants.NavigatedFromParameter, nameof(RegisterPageViewModel));

				if (_navigateToType == null)
				{
					await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel,HomePageViewModel>(
						parameters, null, true);
				}
				else
				{
					// The target type is also passed along so the page it resolves to can read it.
					parameters.Add(Constants.NavigateToAfterLogin, (_navigateToType));

					await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel>(_navigateToType,
						parameters, null, true);
				}
			}
			else
			{
				UserDialogs.Instance.HideLoading();
				UserDialogs.Instance.Alert("Username or Password is incorrect");
			}
		}

        private async Task Register()
        {
            if (!Validate())
            {
                return;
            }

            // Trims whitespace at both ends. Username is non-null here because Validate rejects
            // null before this point.
            User.Username = User.Username.TrimEnd().TrimStart();

            UserDialogs.Instance.ShowLoading();

            var result = await _dataManager.Register(User);

            // On failure only the loading dialog is hidden; this method shows no message.
            if (result)
            {
                UserDialogs.Instance.HideLoading();

				// Both trackers record the sign-up before the login attempt, so it is counted even
				// if the login then fails.
				_trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_COMPLETE_SIGNUP);

				(Xamarin.Forms.Application.Current as App).Container.Resolve<IFacebookTrackerService>().TrackEvent("user_registers");

				await Login();
            }
            else
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Checks in a fixed order: username length, display name, email format, first name, last
        /// name, then password against its confirmation. The first failure alerts and returns
        /// false.
        /// </summary>
        private bool Validate()
        {
            if (!Validate(User.Username, nameof(User.Username), Constants.MinUsernameLength))
            {
                return false;
            }

            if (!Validate(User.DisplayName, nameof(User.DisplayName)))
            {
                return false;
            }

            if (!ValidationExtension.IsValidEmail(User.Email))
            {
                UserDialogs.Instance.Alert("Email is invalid");
                return false;
            }

            if (!Validate(User.FirstName, nameof(User.FirstName)))
            {
                return false;
            }

            if (!Validate(User.LastName, nameof(User.LastName)))
            {
                return false;
            }

            if (!PasswordValidator.ValidatePassword(User.Password, _passwordConfirmation))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With a positive minLength, only null and length are checked, so a string of spaces long
        /// enough passes. Otherwise the value must not be blank. For example, with minLength 3, the
        /// value "ab" fails with "Username must contain at least 3 symbols". Both branches reject
        /// null before the character check runs.
        /// </summary>
        private bool Validate(string value, string propertyName, int minLength = -1)
        {
            if (minLength > 0)
            {
                if (value == null || value.Length < minLength)
                {
                    UserDialogs.Instance.Alert($"{propertyName} must contain at least {minLength} symbols");
                    return false;
                }
            }
            else if (!IsNotEmptyValidation(value, propertyName))
            {
                return false;
            }

            if (!RestrictedCharactersValidation(value, propertyName))
            {
                return false;
            }

            return true;
        }

        private bool IsNotEmptyValidation(string value, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                UserDialogs.Instance.Alert($"{propertyName} can not be empty");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fails when the value is longer than maxCaracters. The value must be non-null.
        /// </summary>
        private bool MaxCharactersValidation(string value, string propertyName, int maxCaracters)
        {
            if (value.Length > maxCaracters)
            {
                UserDialogs.Instance.Alert($"{propertyName} can not be longer then {maxCaracters} characters");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects any '&lt;' or '&gt;' anywhere in the value. The value must be non-null, which
        /// the checks in Validate ensure.
        /// </summary>
        private bool RestrictedCharactersValidation(string value, string propertyName)
        {
            if (value.Contains("<") || value.Contains(">"))
            {
                UserDialogs.Instance.Alert($"{propertyName} can not contain symbols '<' or '>'");
                return false;
            }

            return true;
        }

        #endregion
    }
}
