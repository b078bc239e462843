/*
 * Drives the app's launch. Each time this page is shown, Initialize wipes the stored session
 * unless automatic login is on, then picks one of two paths. If the new-to-yoga question has no
 * answer yet, it is a first start: the device is registered or logged in, and on success
 * InitialPopupPage is pushed, whose Yes and No commands store the answer and route through
 * Navigate. Otherwise it is a returning start, handled by Login. Every server call goes through
 * DoApiRequest, which turns an empty result into either the downloads page or the no-internet
 * alert. ConnectivityChanged reruns Initialize when the connection returns while that alert is
 * showing.
 */
using Acr.UserDialogs;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Resources;
using CyleRia.Views;

namespace CyleRia.ViewModels
{
    public class StartupPageViewModel : ViewModelBase
    {
        private readonly IDataManager _dataManager;
        private readonly IDownloadManager _downloadManager;
        private readonly ITrackerService _trackerService;

        /// <summary>
        /// Set by Initialize from whether IsNewToYoga is still null. LoginDevice reads it to choose
        /// between pushing the question popup and navigating directly.
        /// </summary>
        private bool _firstStart;
        private bool _isLoading;
        private bool _displayLoadingText = false;
        private bool _isNoInternetAlertVisible;
        /// <summary>
        /// Set only by YesCommand and used once by Navigate, which sends a trial device to the
        /// beginner page instead of home and then clears it.
        /// </summary>
        private bool _isNewSelected = false;

        public bool DisplayLoadingText
        {
            get => _displayLoadingText;
            set => SetProperty(ref _displayLoadingText, value);
        }

        public bool IsNoInternetAlertVisible
        {
            get => _isNoInternetAlertVisible;
            set => SetProperty(ref _isNoInternetAlertVisible, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            // The timer starts only on a false-to-true change, so repeated true assignments do not
            // stack timers. Turning loading off hides the slow-loading text at once.
            set
            {
                if (_isLoading != value)
                {
                    if (value)
                    {
                        StartTimer();
                    }
                    else
                    {
                        DisplayLoadingText = false;
                    }
                }
                SetProperty(ref _isLoading, value);
            }
        }

        /// <summary>
        /// Runs once: returning false stops the timer after its first tick, so the text appears
        /// only if loading is still running five seconds after it began.
        /// </summary>
        private void StartTimer() =>
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (IsLoading)
                {
                    DisplayLoadingText = true;
                }
                return false;
            });

        public ICommand RetryCommand =>
            new SingleExecutionCommand(async () =>
            {
                await Initialize();
            });

        public SingleExecutionCommand YesCommand =>
            new SingleExecutionCommand(async () =>
            {
                // Storing the answer makes IsNewToYoga non-null, so any later Initialize takes the
                // returning Login path instead of showing the popup again. This includes the retry
                // started by ConnectivityChanged.
                Settings.IsNewToYoga = true;
                _isNewSelected = true;
                await PopupNavigation.Instance.PopAsync();

                // The popup is closed before connectivity is checked. When offline, the alert
                // shown here is what lets ConnectivityChanged restart startup once the connection
                // returns.
                if (!IsInternetConnectivity)
                {
                    IsNoInternetAlertVisible = true;
                    return;
                }

                // CurrentAccessState comes from the base class. With _isNewSelected set, a
                // DeviceRegisteredTrial state leads to the beginner page.
                await Navigate(CurrentAccessState);
            });

        public SingleExecutionCommand NoCommand =>
            new SingleExecutionCommand(async () =>
            {
                // Same flow as YesCommand but leaves _isNewSelected false, so a trial device goes
                // to the home page.
                Settings.IsNewToYoga = false;
                await PopupNavigation.Instance.PopAsync();

                if (!IsInternetConnectivity)
                {
                    IsNoInternetAlertVisible = true;
                    return;
                }

                await Navigate(CurrentAccessState);
            });

        public StartupPageViewModel(INavigationService navigationService,
                                    IDataManager dataManager,
                                    IDownloadManager downloadManager,
                                    ITrackerService trackerService)
            : base(navigationService)
        {
            _dataManager = dataManager;
            _downloadManager = downloadManager;
            _trackerService = trackerService;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Initialize is awaited before connectivity tracking begins, so connection events only
            // trigger retries after the first attempt has finished.
            base.OnNavigatedTo(parameters);
            await Initialize();
            ConnectivityService.StartTracking();
        }

        protected override async void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            base.ConnectivityChanged(sender, e);
            // Retrying only while the no-internet alert is visible keeps ordinary connection
            // changes from restarting startup during a flow that is succeeding.
            if(IsInternetConnectivity && IsNoInternetAlertVisible)
            {
                await Initialize();
            }
        }

        private async Task Initialize()
        {
            // Without automatic login the session is wiped on every start. The token is emptied
            // and its expiry set to now, and the password is cleared. A known access state is
            // reset to Unknown with zero days remaining.
            if (!Settings.LoginAutomatically)
            {
                Settings.PrivateAccessToken = string.Empty;
                Settings.TokenExpirationDate = DateTime.UtcNow;

                if (!string.IsNullOrEmpty(Settings.Password)) Settings.Password = string.Empty;

                if (AccessManager.AccessState != AccessStateEnum.Unknown)
                {
                    Settings.AccessState = AccessStateEnum.Unknown;
                    Settings.DaysRemaining = 0;
                }
            }
            IsNoInternetAlertVisible = false;
            // Example: on a fresh install IsNewToYoga is null, so _firstStart is true. After the
            // popup answer is stored the value is true or false, and later starts skip the
            // first-start branch.
            _firstStart = Settings.IsNewToYoga == null;
            IsLoading = true;

            if (_firstStart)
            {
                _trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_APP_OPENED);
                var deviceInfo = await _dataManager.GetDeviceInfo();
                // Missing device info leads straight to registration. When info exists but device
                // login fails, the failure is logged and the device is registered again.
                if (deviceInfo == null)
                {
                    await RegisterDevice();
                }
                else if (!await LoginDevice())
                {
                    LogHelper.Error(new Exception("Start Up Failure - Login Device failed after Get Device Info on First Start"), $"Device ID={DeviceInfoHelper.DeviceId}");
                    await RegisterDevice();
                }
            }
            else
            {
                await Login();
            }
        }

        private async Task RegisterDevice()
        {
            // A false result equals default(bool), so a failed registration goes through the same
            // fallback in DoApiRequest as having no connection, and no login is attempted.
            var registered = await DoApiRequest(_dataManager.RegisterDevice);
            if (registered)
            {
                (App.Current as App).Container.Resolve<IFacebookTrackerService>().TrackEvent("user_trial_start");
                // After a successful registration, LoginDevice immediately fetches the token and
                // access state. If that fails, the error is only logged; no further navigation
                // happens here.
                if (!await LoginDevice())
                {
                    LogHelper.Error(new Exception("Start Up Failure - Device login failed right after registration"), $"Device ID={DeviceInfoHelper.DeviceId}");
                }
            }
        }

        private async Task Login()
        {
            // Offline start with a known access state: Subscription, UserRegisteredTrial and
            // UserRegisteredTrialExpired go straight to the downloads page. Other states continue
            // to the checks below.
            if (!IsInternetConnectivity && AccessManager.AccessState != AccessStateEnum.Unknown)
            {
                var pageAllowed = new List<AccessStateEnum> { AccessStateEnum.Subscription, AccessStateEnum.UserRegisteredTrial, AccessStateEnum.UserRegisteredTrialExpired }.Contains(AccessManager.AccessState);
                if(pageAllowed)
                {
                    IsLoading = false;
                    await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, DownloadsPageViewModel>(new NavigationParameters { { ConstantHelper.NavigatingToParameter, typeof(DownloadsPageViewModel) } });
                    return;
                }
            }

            // With no saved password and a connection, the device is logged in and re-registered
            // if that fails. Otherwise, a saved password with automatic login signs the user in.
            // Anything else, including offline without a password, shows the login page.
            if (string.IsNullOrWhiteSpace(Settings.Password) && IsInternetConnectivity)
            {
                if (!await LoginDevice())
                {
                    LogHelper.Error(new Exception("Start Up Failure - Login Device failed after First Start, reregistering"), $"Device ID={DeviceInfoHelper.DeviceId}");
                    await RegisterDevice();
                }
            }
            else
            {
                if (Settings.LoginAutomatically && !string.IsNullOrWhiteSpace(Settings.Password))
                {
                    await LoginUser();
                }
                else
                {
                    await NavigateToLoginPage();
                }
            }
        }

        private async Task<bool> LoginDevice()
        {
            var result = await DoApiRequest(_dataManager.Login);
            // An empty or whitespace token is not default(string), so DoApiRequest returns it
            // unchanged and this check catches it. A null token has already run the fallback
            // inside DoApiRequest.
            if (!string.IsNullOrWhiteSpace(result))
            {
                var accessState = await DoApiRequest(AccessManager.UpdateAccessState);
                if (accessState != AccessStateEnum.Unknown)
                {
                    // On first start, loading is cleared before the popup is pushed, because the
                    // flow continues in YesCommand or NoCommand. Returning devices are routed by
                    // Navigate.
                    if (_firstStart)
                    {
                        IsLoading = false;
                        await PopupNavigation.Instance.PushAsync(new InitialPopupPage());
                    }
                    else
                    {
                        await Navigate(accessState);
                    }
                    return true;
                }

                LogHelper.Error(new Exception("Start Up Failure - Login Device Access Mode Invalid"), $"Device ID={DeviceInfoHelper.DeviceId}");
                return false;
            }
            else
            {
                LogHelper.Error(new Exception("Start Up Failure - Login Device Failed w No Token"), $"Device ID={DeviceInfoHelper.DeviceId}");
                return false;
            }
        }

        private async Task LoginUser()
        {
            // The saved username and password go through the same wrapper as the other calls.
            var result = await DoApiRequest(async () =>
            {
                return await _dataManager.Login(true, Settings.Username, Settings.Password);
            }, false);
            // Any empty result, whether null or whitespace, ends at the login page here.
            if (!string.IsNullOrWhiteSpace(result))
            {
                var accessState = await DoApiRequest(AccessManager.UpdateAccessState);
                if (accessState != AccessStateEnum.Unknown)
                {
                    // The subscription is verified only after a valid access state is obtained,
                    // and before the home page is shown.
                    await _dataManager.VerifySubscriptionAsync();
                    await NavigateToHomePage();
                }
                else
                {
                    LogHelper.Error(new Exception("Start Up Failure - Login User Access Mode Invalid"), $"Device ID={DeviceInfoHelper.DeviceId},username={Settings.Username}");
                    await NavigateToLoginPage();
                }
            }
            else
            {
                await NavigateToLoginPage();
            }
        }

        private async Task Navigate(AccessStateEnum accessState)
        {
            // Only DeviceRegisteredTrial leads into the app from here. Every other state,
            // including Unknown and Subscription, sends the user to the login page.
            if (accessState == AccessStateEnum.DeviceRegisteredTrial)
            {
                if (_isNewSelected)
                {
                    _isNewSelected = false;
                    await NavigateToBeginnerPage();
                }
                else
                {
                    await NavigateToHomePage();
                }
            }
            else
            {
                await NavigateToLoginPage();
            }
        }

        private async Task NavigateToLoginPage()
        {
            // Each navigation helper clears IsLoading first, so the loading indicator and the
            // delayed text are gone before the page changes.
            IsLoading = false;
            await NavigationService.StartFromCurrentPage<NavigationPageViewModel, LoginPageViewModel>(new NavigationParameters { { ConstantHelper.NavigatedFromParameter, typeof(StartupPageViewModel) } });
        }

        private async Task NavigateToHomePage()
        {
            IsLoading = false;
            await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, HomePageViewModel>(new NavigationParameters { { ConstantHelper.NavigatedFromParameter, nameof(StartupPageViewModel) } });
        }

        private async Task NavigateToBeginnerPage()
        {
            IsLoading = false;
            // Resets to the same menu and home stack as NavigateToHomePage, passing the beginner
            // view model's full type name as an extra argument to ResetNavigation.
            await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, HomePageViewModel>(new NavigationParameters { { ConstantHelper.NavigatedFromParameter, nameof(StartupPageViewModel) } }, null, true, typeof(YogaForBeginnersPageViewModel).FullName);
        }

        /// <summary>
        /// The request runs only when online. Any result equal to default(T) counts as a failure:
        /// null, false, or the enum's default value. On failure, loading stops and the downloads
        /// page opens if a downloaded class exists, after calling InitiativeCheckStatus(false);
        /// otherwise the no-internet alert shows. The result is returned either way, so callers
        /// still see the failure.
        /// </summary>
        private async Task<T> DoApiRequest<T>(Func<Task<T>> request, bool navigateToDownloads = true)
        {
            T result = default(T);

            if (IsInternetConnectivity)
            {
                result = await request();
            }

            if (EqualityComparer<T>.Default.Equals(result, default(T)))
            {
                IsLoading = false;
                var list = _downloadManager.GetDownalodedClasses(new FilterModel());
                // list?.Count > 0 is false for a null list as well as an empty one, so both cases
                // show the alert.
                if (list?.Count > 0)
                {
                    ConnectivityService.InitiativeCheckStatus(false);
                    await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, DownloadsPageViewModel>(new NavigationParameters { { ConstantHelper.NavigatingToParameter, typeof(DownloadsPageViewModel) } });
                }
                else
                {
                    IsNoInternetAlertVisible = true;
                }
            }
            return result;
        }
    }
}
