/*
 * Drives the sign-in screen: it checks the entered credentials, logs in through the data manager,
 * refreshes access and subscription state, then resets the navigation stack to the menu shell with
 * either the home page or the page the caller asked for. Initialize reads the requested
 * destination and the page type that opened this screen from the navigation parameters. Those two
 * fields then decide where the register and login commands send the user and whether the offline
 * shortcut to downloads is offered. The trial text is recomputed from the global access state on
 * every read. The downloads flag is recomputed on initialize, on each arrival and on every
 * connectivity change.
 */
namespace CyleRia.ViewModels
{
    using System.Collections.Generic;
    using System.Windows.Input;

    using Acr.UserDialogs;

    using Prism.Navigation;

    using CyleRia.Contracts.Managers;
    using CyleRia.Extensions;
    using CyleRia.Helpers;
    using CyleRia.Managers;
    using CyleRia.Models.Enums;

    using Device = Xamarin.Forms.Device;

    public class LoginPageViewModel : ViewModelBase
    {
        // Parameters
        private string _username;
        private string _password;
        private bool _loginAutomatically;
        /// <summary>
        /// Page to open after a successful login, or null to go to home; it is set only from the
        /// navigation parameters in Initialize.
        /// </summary>
        private System.Type _navigateToType;
        /// <summary>
        /// Page type that opened this screen; it changes the register route, whether the saved
        /// username is prefilled, whether settings are reset after login and whether the downloads
        /// shortcut can appear.
        /// </summary>
        private System.Type _navigateFromType;
        private bool _canGoToDownloads;

        // Services
        private readonly IDataManager _dataManager;
        private readonly IDownloadManager _downloadManager;
        private readonly Contracts.Services.ITrackerService _trackerService;

        public string Username
        {
            get => _username;
            set => this.SetProperty(ref _username, value);
        }

        public string Password
        {
            get => this._password;
            set => this.SetProperty(ref this._password, value);
        }

        public bool LoginAutomatically
        {
            get => this._loginAutomatically;
            set => this.SetProperty(ref this._loginAutomatically, value);
        }

        public bool CanGoToDownloads
        {
            get => this._canGoToDownloads;
            set => this.SetProperty(ref this._canGoToDownloads, value);
        }

        public string TrialMessage
        {
            get
            {
                string message = "";
                // Any access state other than the two device trial states gives an empty string;
                // for example, DeviceRegisteredTrial with DaysRemaining 3 gives "You have 3 days
                // left of your trial.".
                if(AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrialExpired)
                {
                    message = "Your trial has expired.";
                }
                else if(AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrial)
                {
                    message = $"You have {AccessManager.DaysRemaining} days left of your trial.";
                }
                return message;
            }
        }

        /// <summary>
        /// Matches exactly the two states for which TrialMessage returns text; having no backing
        /// field, it raises no change notification by itself, so Initialize raises it explicitly.
        /// </summary>
        public bool ShowTrialMessage => AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrialExpired ||
                                        AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrial;

        #region -- Command Proprties

        /// <summary>
        /// Each command getter builds a new SingleExecutionCommand on every read, so no command
        /// instance is shared between bindings.
        /// </summary>
        public ICommand AutoLoginTappedCommand => new SingleExecutionCommand(() =>
        {
            LoginAutomatically = !LoginAutomatically;
        });

        public ICommand GoToRegisterCommand => new SingleExecutionCommand(async () =>
        {
            _trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_INITIATE_SIGNUP);
            NavigationParameters navigationParams = new NavigationParameters();
            // Both the destination and the origin are forwarded so the register flow receives the
            // same routing data this screen was given.
            navigationParams.Add(ConstantHelper.NavigateToAfterLogin, _navigateToType);
            navigationParams.Add(ConstantHelper.NavigatedFromParameter, _navigateFromType);
            // From the menu, register opens inside the menu's navigation page; from the account
            // page, the stack is rebuilt as menu, navigation and account and then register is
            // opened by its full type name; otherwise register is pushed on the current stack.
            if(this._navigateFromType == typeof(MenuPageViewModel))
            {
                await this.NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, RegisterPageViewModel>(navigationParams);
            } 
            else if(this._navigateFromType == typeof(AccountPageViewModel))
            {
                await this.NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, AccountPageViewModel>(navigationParams, null, false, typeof(RegisterPageViewModel).FullName);
            }
            else
            {
                await this.NavigationService.NavigateAsync<RegisterPageViewModel>(navigationParams);
            }
        });
        public ICommand LoginCommand => new SingleExecutionCommand(async () =>
        {
            // Empty or whitespace input stops here, before the loading indicator is shown, so no
            // HideLoading is needed on this path.
            if(string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
            {
                UserDialogs.Instance.Alert("Username and Password can not be empty");
                return;
            }
            UserDialogs.Instance.ShowLoading();
            // Any non-blank string returned by Login counts as success; null, empty or whitespace
            // counts as failure.
            if(!string.IsNullOrWhiteSpace(await _dataManager.Login(LoginAutomatically, Username, Password)))
            {
                // Access state is refreshed before navigating because the menu builds its account
                // and join entries from AccessManager.AccessState during its Initialize.
                await AccessManager.UpdateAccessState();
                await _dataManager.VerifySubscriptionAsync();
                UserDialogs.Instance.HideLoading();
				if(_navigateFromType == typeof(AccountPageViewModel))
				{
					Settings.NewUserReset();
				}
                NavigationParameters parametersParam = new NavigationParameters();
                // The origin is sent as a string name here, not as a Type; the menu compares this
                // key only against a string page name.
                parametersParam.Add(ConstantHelper.NavigatedFromParameter, nameof(LoginPageViewModel));
                if(_navigateToType == null)
                {
                    await this.NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, HomePageViewModel>(parametersParam);
                }
                else
                {
                    // Forwarding the destination lets the menu's Initialize highlight the item
                    // whose page type matches it.
                    parametersParam.Add(ConstantHelper.NavigateToAfterLogin, _navigateToType);
                    await this.NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel>(_navigateToType, parametersParam);
                }
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Username or Password is incorrect");
            }
        });
        public ICommand SkipCommand => new SingleExecutionCommand(async () =>
        {
            // Goes to home without logging in, discarding any requested destination.
            await this.NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, HomePageViewModel>();
        });
        public ICommand ForgotUsernameCommand => new SingleExecutionCommand(() =>
        {
            // Opens an external web page in the device browser; no in-app navigation happens.
            Device.OpenUri(new System.Uri("https://www.studio.example/Utilities/ForgotUsername.aspx"));
        });
        public ICommand ForgotPasswordCommand => new SingleExecutionCommand(() =>
        {
            Device.OpenUri(new System.Uri("https://www.studio.example/Utilities/LoginExt/tabid/165/ctl/SendPassword/Default.aspx"));
        });

        public ICommand GoToDownloadsCommand => new SingleExecutionCommand(async () =>
        {
            var parametersParam = new NavigationParameters();
            // The menu's Initialize reads this key to mark the downloads entry as selected.
            parametersParam.Add(ConstantHelper.NavigatingToParameter, typeof(DownloadsPageViewModel));
            await this.NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, DownloadsPageViewModel>(parametersParam);
        });

        #endregion

        public LoginPageViewModel(INavigationService navigationService,
                                  IDataManager dataManager,
                                  IDownloadManager downloadManager,
                                  Contracts.Services.ITrackerService trackerService)
            : base(navigationService)
        {
            this._dataManager = dataManager;
            this._downloadManager = downloadManager;
            this._trackerService = trackerService;
            // Automatic login starts switched on until the user toggles it.
            this._loginAutomatically = true;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // A missing key leaves the field null, and a value that is not a Type also becomes
            // null through the as cast.
            if(parameters.ContainsKey(ConstantHelper.NavigateToAfterLogin))
            {
                _navigateToType = parameters[ConstantHelper.NavigateToAfterLogin] as System.Type;
            }
            if(parameters.ContainsKey(ConstantHelper.NavigatedFromParameter))
            {
                _navigateFromType = parameters[ConstantHelper.NavigatedFromParameter] as System.Type;
            }
            this.RaisePropertyChanged(nameof(ShowTrialMessage));
            // Arriving from the account page leaves the username unfilled; any other origin
            // prefills it from the saved settings.
            if(this._navigateFromType != typeof(AccountPageViewModel))
            {
                Username = Settings.Username;
            }
            SetCanGoToDownloads();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            SetCanGoToDownloads();
        }

        protected override void ConnectivityChanged(object sender, Contracts.Services.ConnectivityChangedEventArgs e)
        {
            base.ConnectivityChanged(sender, e);
            SetCanGoToDownloads();
        }

        /// <summary>
        /// All five conditions must hold; for example, being offline with 2 downloaded classes, no
        /// destination, opened from the startup page and in the Subscription state gives true, and
        /// regaining a connection flips it to false.
        /// </summary>
        private void SetCanGoToDownloads()
        {
            List<AccessStateEnum> validAccessList = new List<AccessStateEnum>
            {
                AccessStateEnum.Subscription,
                AccessStateEnum.UserRegisteredTrial,
                AccessStateEnum.UserRegisteredTrialExpired
            };
            // A null list from GetDownalodedClasses makes the lifted comparison false, so the
            // shortcut stays hidden.
            CanGoToDownloads = !this.IsInternetConnectivity &&
                               this._downloadManager.GetDownalodedClasses(new Models.Views.FilterModel())?.Count > 0 &&
                               this._navigateToType == null &&
                               this._navigateFromType == typeof(StartupPageViewModel) &&
                               validAccessList.Contains(AccessManager.AccessState);
        }
    }
}
