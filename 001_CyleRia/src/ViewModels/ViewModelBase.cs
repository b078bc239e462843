/*
 * Base view model for every page: it tracks the current page name, connectivity and access state,
 * and logs navigation events and sends them to analytics. Initialize runs on first arrival and
 * subscribes to connectivity changes. OnNavigatedFrom unsubscribes and clears _gotInNavigation, so
 * a later OnNavigatedTo subscribes again. Connectivity changes and OnResume refresh the access
 * state and can reset navigation to the home stack when a subscription is confirmed or a trial
 * expires. The previous access state and the purchase-restore guard are static and shared by every
 * view model.
 */
using System;
using System.Threading.Tasks;
using Prism;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;

namespace CyleRia.ViewModels
{
    public class ViewModelBase: BindableBase, INavigationAware, INavigatedAware, IInitialize, IDestructible, IApplicationLifecycleAware
    {
        /// <summary>
        /// Services come from the App container, not from constructor parameters, so subclasses
        /// only have to pass the navigation service.
        /// </summary>
        protected INavigationService NavigationService { get; private set; }
        protected IConnectivityService ConnectivityService;
        protected IAccessManager AccessManager;

        private string _title;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private bool _isInternetConnectivity;
        public bool IsInternetConnectivity { get => _isInternetConnectivity; private set => SetProperty(ref _isInternetConnectivity, value); }

        private bool _prevInternetConnectivityState;
        private bool _gotInNavigation;
        private string _currentPage;

        #region access state
        /// <summary>
        /// Static, so the last known access state is shared by all view models; OnResume compares
        /// against it.
        /// </summary>
        private static AccessStateEnum _prevAccessState;
        public AccessStateEnum CurrentAccessState => AccessManager.AccessState;
        #endregion

        /// <summary>
        /// Static guard, so while one view model is verifying the subscription, connectivity
        /// handlers in other view models skip the check.
        /// </summary>
        private static bool _restoringPurchase;

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
            var container = (Application.Current as App)?.Container;
            var conectivityService = container.Resolve(typeof(IConnectivityService)) as IConnectivityService;
            if (conectivityService != null)
            {
                ConnectivityService = conectivityService;
            }

            var accessService = container.Resolve(typeof(IAccessManager)) as IAccessManager;
            if (accessService != null)
            {
                AccessManager = accessService;
            }
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
            // Stores the page name from the navigation path; later log lines and the analytics
            // event name use it.
            _currentPage = NavigationService.GetNavigationUriPath().CurrentPageFromNavigationUriPath();
            LogHelper.Debug($"{_currentPage}, params: {parameters.ToStringSafe()}, navigation stack: {NavigationService.GetNavigationUriPath()}");
            // Marks the connectivity subscription as made, so the OnNavigatedTo that follows does
            // not subscribe a second time.
            _gotInNavigation = true;
            if (ConnectivityService != null)
            {
                IsInternetConnectivity = ConnectivityService.IsConnected;
                ConnectivityService.ConnectivityChanged += ConnectivityChanged;
            }

            _prevAccessState = AccessManager.AccessState;
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            // Fallback for when Initialize has not set the page name.
            if (_currentPage == null)
            {
                _currentPage = NavigationService.GetNavigationUriPath().CurrentPageFromNavigationUriPath();
            }
            LogHelper.Debug($"{_currentPage}");
            // This branch runs when the page is reached again after OnNavigatedFrom, such as on
            // going back, and restores the subscription that was removed there.
            if (!_gotInNavigation)
            {
                if (ConnectivityService != null)
                {
                    IsInternetConnectivity = ConnectivityService.IsConnected;
                    ConnectivityService.ConnectivityChanged += ConnectivityChanged;
                }
                RaisePropertyChanged(nameof(IsInternetConnectivity));
            }

            // A tracking failure is logged and does not interrupt navigation.
            try
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Navigated to: " + _currentPage, new System.Collections.Generic.Dictionary<string, string> { { "Parameters", parameters.ToStringSafe() } });
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "Error Tracking Navigation Event");
            }
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            LogHelper.Debug($"{_currentPage}, params: {parameters.ToStringSafe()}");
            if (ConnectivityService != null)
            {
                // Unsubscribing here stops a page that is not shown from reacting to connectivity
                // changes.
                ConnectivityService.ConnectivityChanged -= ConnectivityChanged;
            }
            _gotInNavigation = false;
        }

        public virtual void Destroy()
        {
            LogHelper.Debug($"{_currentPage}");
        }

        protected virtual async void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The previous value is kept, so the restore check below runs only on a real change
            // from offline to online.
            _prevInternetConnectivityState = IsInternetConnectivity;
            IsInternetConnectivity = e.IsConnected;

            // An access state still Unknown is resolved first, so the trial check below sees a
            // real state.
            if (e.IsConnected && AccessManager.AccessState == AccessStateEnum.Unknown)
            {
                await AccessManager.UpdateAccessState();
            }

            // once internet connection is back and user is in a registered trial let's restore purchase to make sure subscription status is actual
            if (_prevInternetConnectivityState != IsInternetConnectivity &&
                e.IsConnected &&
                _restoringPurchase == false &&
                AccessManager.AccessState != AccessStateEnum.Subscription &&
                (AccessManager.AccessState == AccessStateEnum.UserRegisteredTrial || AccessManager.AccessState == AccessStateEnum.UserRegisteredTrialExpired))
            {
                try
                {
                    // Set before the await and cleared in finally, so the guard is released even
                    // when verification throws.
                    _restoringPurchase = true;
                    var dataManager = (Application.Current as App).Container.Resolve<IDataManager>();
                    await dataManager.VerifySubscriptionAsync();
                    // Verification turned a trial into a subscription, so the user goes back and
                    // the stack is rebuilt at the home page. The view model's type name is passed
                    // as the page navigated from.
                    if (AccessManager.AccessState == AccessStateEnum.Subscription)
                    {
                        await NavigationService.GoBackAsync();
                        await Task.Delay(100);
                        await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, HomePageViewModel>(
                            new NavigationParameters { { ConstantHelper.NavigatedFromParameter, GetType().Name } });
                    }
                }
                finally
                {
                    _restoringPurchase = false;
                }
            }
        }


        /// <summary>
        /// Returns true and runs the optional callback when the current access state is in the
        /// required list. Otherwise it shows the access popup with popupType and returns false
        /// without calling the callback.
        /// </summary>
        protected async Task<bool> ValidateAccess(System.Collections.Generic.List<AccessStateEnum> requiredAccesStates, string popupType, Action call = null)
        {
            if (requiredAccesStates.Contains(AccessManager.AccessState))
            {
                call?.Invoke();
                return true;
            }

            await NavigationService.ShowPopup<AccessPopupPageViewModel>(ConstantHelper.AccessPopupPage,
                new NavigationParameters { { ConstantHelper.PopupPageTypeParameter, popupType } });

            return false;
        }

        public virtual async void OnResume()
        {
            try
            {
                await AccessManager.UpdateAccessState();
                
                var newState = AccessManager.AccessState;
                // Only an expired trial triggers the reset; that path returns before
                // _prevAccessState is updated, so the stored state stays at its old value.
                if (newState != _prevAccessState)
                {
                    // Handle states when a user should get back to home page
                    if (newState == AccessStateEnum.DeviceRegisteredTrialExpired ||
                        newState == AccessStateEnum.UserRegisteredTrialExpired)
                    {
                        await NavigationService.GoBackAsync();
                        await Task.Delay(100);
                        await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, HomePageViewModel>(
                            new NavigationParameters { { ConstantHelper.NavigatedFromParameter, GetType().Name } });

                        return;
                    }
                }

                // Every other state is recorded here, including a change such as trial to
                // subscription, and no navigation follows.
                _prevAccessState = newState;
            }
            catch (Exception e)
            {
                // Errors from the access update or from navigation are logged, not thrown out of
                // this async void handler.
                LogHelper.Error(e);
            }
        }

        public virtual void OnSleep()
        {
            
        }
    }
}
