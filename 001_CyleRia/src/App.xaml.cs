/*
 * Bootstraps the Prism/Unity application and handles its lifecycle. Prism calls RegisterTypes
 * first, which pairs each page with its view model for navigation (with separate phone and tablet
 * views), names the popups, registers shared singleton services and swaps in a tracker aggregator.
 * OnInitialized then sets up logging, localization and Android keyboard behaviour, and navigates
 * to the startup view model. OnSleep and OnResume pause and restart connectivity tracking, and
 * OnResume also restarts downloads. GoBack decides whether a hardware back press may go through,
 * and at the root it needs a second press within three seconds.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Repositories;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Managers;
using CyleRia.Repositories;
using CyleRia.Services;
using CyleRia.ViewModels;
using CyleRia.Views;
using CyleRia.Views.ClassListingViews;
using CyleRia.Views.FilterViews;
using CyleRia.Views.ProgramDetailsViews;
using CyleRia.Views.TabletViews.HomeViews;
using Xamarin.Forms;
using System;
using Acr.UserDialogs;
using System.Diagnostics;
using CyleRia.Views.Account;
using CyleRia.Views.AccessPopupPages;
using CyleRia.Views.DownloadsPages;
using CyleRia.Views.PhoneViews.HomeViews;
using CyleRia.Views.PhoneViews.ProgramListViews;
using CyleRia.Views.RatingRequestPopupPages;
using CyleRia.Views.SupportPages;
using CyleRia.Views.TabletViews;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace CyleRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Time of the last root-level back press that showed the quit toast. It is null until the
        /// first such press and is set only inside GoBack's main-thread callback.
        /// </summary>
        private DateTime? _lastTimeClickedBackButton;

        /// <summary>
        /// Passes a null platform initializer to the main constructor.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// Loads the XAML resources before anything else runs. Logging is set up before device info
        /// is logged, and navigation comes last, after platform and localization setup.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            LogHelper.Setup();
            DeviceInfoHelper.LogDeviceInfo();

            // A platform-specific setting that makes the Android window resize when the soft
            // keyboard opens. It has no effect on other platforms.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().
                                                    UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            LocalizationHelper.SetupLocalization();

            // Navigates by view-model type, which relies on the StartupPage and
            // StartupPageViewModel pairing registered in RegisterTypes.
            await NavigationService.NavigateAsync<StartupPageViewModel>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterTypeForViewModelNavigation<MenuPage, MenuPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<CustomNavigationPage, NavigationPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<ClassDetailsPage, ClassDetailsPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<AllClassesPage, AllClassesPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<StartupPage, StartupPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<FilterPage, FilterPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<WriteReviewPage, WriteReviewPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<FilterOptionsPage, FilterOptionsPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<ProgramDetailsPage, ProgramDetailsPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<VideoPage, VideoPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<AccountPage, AccountPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<JoinPage, JoinPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<FilterGroupedOptionsPage, FilterGroupedOptionsPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<ProfilePage, ProfilePageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<AudioPlayerPage, AudioPlayerPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<DownloadsPage, DownloadsPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<DownloadsSettingsPage, DownloadsSettingsPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<FavoritesPage, FavoritesPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<RegisterPage, RegisterPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<LoginPage, LoginPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<YogaForBeginnersPage, YogaForBeginnersPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<AboutPage, AboutPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<SupportPage, SupportPageViewModel>();
            containerRegistry.RegisterTypeForViewModelNavigation<ContactPage, ContactPageViewModel>();

            containerRegistry.RegisterTypeForViewModelNavigation<SubscriptionDetailsPage, SubscriptionDetailsPageViewModel>();

            containerRegistry.RegisterTypeForViewModelNavigation<KeywordSearchPage, KeywordSearchPageViewModel>();

            // Tablets and phones register different view classes under the same
            // ProgramsPageViewModel and HomePageViewModel, so navigation by view model picks the
            // idiom's layout. ProgramCategoryPage and GoalPage exist only on phones. On any other
            // idiom, none of these pairs are registered.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                containerRegistry.RegisterTypeForViewModelNavigation<Views.TabletViews.ProgramsPage, ProgramsPageViewModel>();
                containerRegistry.RegisterTypeForViewModelNavigation<Views.TabletViews.HomeViews.HomePage, HomePageViewModel>();
            }
            else if (Device.Idiom == TargetIdiom.Phone)
            {
                containerRegistry.RegisterTypeForViewModelNavigation<Views.PhoneViews.ProgramsPage, ProgramsPageViewModel>();
                containerRegistry.RegisterTypeForViewModelNavigation<Views.PhoneViews.HomeViews.HomePage, HomePageViewModel>();
                containerRegistry.RegisterTypeForViewModelNavigation<ProgramCategoryPage, ProgramCategoryPageViewModel>();
                containerRegistry.RegisterTypeForViewModelNavigation<GoalPage, GoalPageViewModel>();
            }

            // Popups are registered under string keys from ConstantHelper, so they are looked up
            // by name rather than by view-model type.
            containerRegistry.RegisterPopups<AccessPopupPage>(ConstantHelper.AccessPopupPage);
            containerRegistry.RegisterPopups<ChangePasswordPopupPage>(ConstantHelper.ChangePasswordPopupPage);
            containerRegistry.RegisterPopups<SubscribeForChallengePopup>(ConstantHelper.SubscribeForChallengePopup);
            containerRegistry.RegisterPopups<RatingRequestPopupPage>(ConstantHelper.RatingRequestPopupPage);

            // Each of these gets one instance per container, which every view model that resolves
            // it shares.
            containerRegistry.RegisterSingleton<IErrorTracker, ErrorTracker>();
            containerRegistry.RegisterSingleton<IDataManager, DataManager>();
            containerRegistry.RegisterSingleton<IApiService, ApiService>();
            containerRegistry.RegisterSingleton<IFilterRepository, FilterRepository>();
            containerRegistry.RegisterSingleton<IDownloadsFilterRepository, DownloadsFilterRepository>();
            containerRegistry.RegisterSingleton<IDownloadFileService, DownloadFileService>();
            containerRegistry.RegisterSingleton<IDownloadManager, DownloadManager>();
            containerRegistry.RegisterSingleton<IDownloadRepository, DownloadRepository>();
            containerRegistry.RegisterSingleton<IPurchaseRepository, PurchaseRepository>();
            containerRegistry.RegisterSingleton<IConnectivityService, ConnectivityService>();
            containerRegistry.RegisterSingleton<IAccessManager, AccessManager>();
                       
            // Resolves the tracker the container already holds before the interface is
            // re-registered below; resolving afterwards would return the aggregator itself. That
            // tracker and an App Center tracker are both added to the aggregator. The aggregator
            // then becomes the ITrackerService instance, so later resolutions get it.
            var trackerService = Container.Resolve<ITrackerService>();
            var ts = new TrackerServiceAggregator();
            ts.AddTracker(trackerService);
            ts.AddTracker(new AppCenterTrackerService());
            containerRegistry.RegisterInstance(typeof(ITrackerService), ts);

            // Exposes the library's static dialogs instance through the container, so view models
            // receive the same object that GoBack uses directly.
            containerRegistry.RegisterInstance(typeof(IUserDialogs), UserDialogs.Instance);

            //Enable dependency resolving in Initial Popup View
            containerRegistry.GetContainer().AddExtension(new Unity.ForceActivation());
        }

        /// <summary>
        /// The base call keeps Prism's default mapping from views to view models. InitialPopupPage
        /// is then mapped explicitly to StartupPageViewModel, so it shares that view-model type
        /// with StartupPage.
        /// </summary>
        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();

            //Configure InitialPopupView vm navigation
            Prism.Mvvm.ViewModelLocationProvider.Register<InitialPopupPage, StartupPageViewModel>();
        }

        /// <summary>
        /// Resolves the connectivity service on each sleep. The null-conditional call means nothing
        /// happens if resolution yields null.
        /// </summary>
        protected override void OnSleep()
        {
            base.OnSleep();

            LogHelper.Debug();

            //Pause tracking connectivity
            var connectivityService = Container.Resolve<IConnectivityService>();
            connectivityService?.StopTracking();
        }

        /// <summary>
        /// Mirrors OnSleep: it restarts pending downloads and resumes the connectivity tracking
        /// that OnSleep stopped.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            LogHelper.Debug();

            //Retry download services
            var downloadManager = Container.Resolve<IDownloadManager>();
            downloadManager?.StartDownloadingAfterLaunch();

            //Track connectivity
            var connectivityService = Container.Resolve<IConnectivityService>();
            connectivityService?.StartTracking();
        }

        /// <summary>
        /// Returns true when the detail stack holds more than one page, when the master pane is
        /// shown, or when the main page is not a MasterDetailPage. At the root it returns false and
        /// posts a toast, unless the previous toast was under three seconds ago. Example: a press
        /// at 10:00:00 returns false and records that time. A press at 10:00:02 compares 10:00:03
        /// with 10:00:02, clears the event aggregator and returns true. A press at 10:00:05 instead
        /// gets a new toast and a new timestamp.
        /// </summary>
        public bool GoBack()
        {
            var masterDetailPage = Current.MainPage as MasterDetailPage;

            if (masterDetailPage != null)
            {
                var detailNavigation = (masterDetailPage.Detail).Navigation;

                if (detailNavigation.NavigationStack.Count > 1 || masterDetailPage.IsPresented)
                {

                    return true;
                }
                else
                {
                    if (_lastTimeClickedBackButton.HasValue)
                    {
                        // A positive result means the last press plus three seconds is still later
                        // than now, so this press falls inside the window.
                        if (DateTime.Compare(_lastTimeClickedBackButton.Value.AddSeconds(3), DateTime.Now) > 0)
                        {
                            NavigationExtention.ClearEventAggregator();
                            return true;
                        }
                    }

                    // The timestamp is set inside the main-thread callback, not before the return.
                    // A press that arrives before the callback runs still sees the previous value.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.Toast("Click again if you want to quit application");

                        _lastTimeClickedBackButton = DateTime.Now;
                    });

                    return false;
                }
            }
            else
            {
                // With no MasterDetailPage as the main page, back presses are never intercepted.
                return true;
            }
        }
    }
}
