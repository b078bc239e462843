/*
 * Shows the current subscription and whether it can be managed from this device. Initialize loads
 * the info under a loading dialog. Assigning SubscriptionInfo recomputes CanBeManaged and
 * refreshes Message, which says where to manage a subscription this device cannot handle.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Api;

namespace CyleRia.ViewModels
{
    public class SubscriptionDetailsPageViewModel : ViewModelBase
    {
        private readonly IDataManager _dataManager;

        private bool _canBeManaged;
        private SubscriptionInfoApiModel _subscriptionInfo;

        #region bindable properties
        public SubscriptionInfoApiModel SubscriptionInfo
        {
            get => _subscriptionInfo;
            set
            {
                SetProperty(ref _subscriptionInfo, value);
                // True only when the purchase store matches the running platform: an Apple
                // purchase on iOS or a Google purchase on Android. Example: a Google purchase
                // viewed on iOS gives false, so Message shows the Play Store text.
                CanBeManaged = _subscriptionInfo != null
                                && ((Device.RuntimePlatform == Device.iOS && _subscriptionInfo.StoreSubscriptionPayType == ConstantHelper.Apple)
                                    || (Device.RuntimePlatform == Device.Android && _subscriptionInfo.StoreSubscriptionPayType == ConstantHelper.Google));
                RaisePropertyChanged(nameof(Message));
            }
        }

        public bool CanBeManaged
        {
            get => _canBeManaged;
            set => SetProperty(ref _canBeManaged, value);
        }

        public string Message
        {
            get
            {
                // Empty when the subscription can be managed here or no info has been loaded. Any
                // pay type other than Apple or Google falls through to the website message.
                if (!CanBeManaged && _subscriptionInfo != null)
                {
                    if (_subscriptionInfo.StoreSubscriptionPayType == ConstantHelper.Apple)
                    {
                        return "Your subscription was purchased through the Apple App Store, so use the App Store to manage this subscription.";
                    }
                    else if (_subscriptionInfo.StoreSubscriptionPayType == ConstantHelper.Google)
                    {
                        return "Your subscription was purchased through the Google Play Store, so use the Play Store to manage this subscription.";
                    }
                    else
                    {
                        return "Your subscription was purchased through the FenvaNex website, so log in to the website to manage this subscription";
                    }
                }
                return string.Empty;
            }
        }

        #endregion

        #region commands
        public ICommand ManageCommand =>
            new SingleExecutionCommand(() =>
            {
                // Compares against the literal platform name. Every platform other than Android
                // opens the iOS management address.
                if (Device.RuntimePlatform == "Android")
                {
                    Device.OpenUri(new Uri(ConstantHelper.ManageAndroidSubscriptionUrl));
                }
                else
                {
                    Device.OpenUri(new Uri(ConstantHelper.ManageIOsSubscriptionUrl));
                }
            });
        #endregion

        public SubscriptionDetailsPageViewModel(INavigationService navigationService,
                                                IDataManager dataManager)
            : base(navigationService)
        {
            _dataManager = dataManager;
        }

        public async override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            UserDialogs.Instance.ShowLoading();
            // The setter runs on this assignment, so CanBeManaged and Message update as soon as
            // the info arrives, including when the info is null.
            SubscriptionInfo = await _dataManager.GetSubscriptionInfo();
            UserDialogs.Instance.HideLoading();
        }
    }
}
