/*
 * Drives the subscription sign-up page. Each time the page is navigated to, Initialize loads up to
 * two subscription offers from the data manager into SubscriptionOffer1 and SubscriptionOffer2.
 * The price properties split each offer's regular or introductory price into whole-dollar and cent
 * strings for binding. The two purchase commands go through ValidateAccess and, when online, call
 * Purchase with the chosen offer's store ID. Purchase connects to the platform store, buys the
 * subscription, keeps the token in a local record until the API accepts it, refreshes access state
 * and resets navigation, and disconnects from the store in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Repositories;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;

namespace CyleRia.ViewModels
{
    /// <summary>
    /// View model for the paid-subscription screen; all display properties are computed on read
    /// from the two offer fields, so they change only when those fields are replaced through their
    /// setters.
    /// </summary>
    public class JoinPageViewModel : ViewModelBase
    {
        #region -- Private fiels region --

        private readonly IDataManager _dataManager;
        private readonly IPurchaseRepository _purchaseRepository;
        private readonly ITrackerService _trackerService;
        /// <summary>
        /// Read directly by every price and discount getter below; assign through the public
        /// properties so bound views get notified.
        /// </summary>
        private SubscriptionOffer _subscriptionOffer1;
        private SubscriptionOffer _subscriptionOffer2;

        /// <summary>
        /// Whole offers response from the last Initialize; Purchase searches its list by store ID
        /// to find the price it reports, so it must hold the list the purchased offer came from.
        /// </summary>
        private SubscriptionOffersApiModel _subscriptionOffers;

        #endregion

        #region -- Public properties region --

        public SubscriptionOffer SubscriptionOffer1
        {
            get => _subscriptionOffer1;
            // Besides its own change, notifies the seven derived display properties for offer 1,
            // because their getters compute from this field and raise no notifications of their
            // own.
            set
            {
                SetProperty(ref _subscriptionOffer1, value);
                RaisePropertyChanged(nameof(OriginalPriceDollars1));
                RaisePropertyChanged(nameof(OriginalPriceCents1));
                RaisePropertyChanged(nameof(OriginalPriceCentsVisible1));
                RaisePropertyChanged(nameof(CurrentPriceDollars1));
                RaisePropertyChanged(nameof(CurrentPriceCents1));
                RaisePropertyChanged(nameof(CurrentPriceCentsVisible1));
                RaisePropertyChanged(nameof(DiscountDesc1));
            }
        }

        public SubscriptionOffer SubscriptionOffer2
        {
            get => _subscriptionOffer2;
            // Same notification fan-out as SubscriptionOffer1, for the seven offer 2 display
            // properties.
            set
            {
                SetProperty(ref _subscriptionOffer2, value);
                RaisePropertyChanged(nameof(OriginalPriceDollars2));
                RaisePropertyChanged(nameof(OriginalPriceCents2));
                RaisePropertyChanged(nameof(OriginalPriceCentsVisible2));
                RaisePropertyChanged(nameof(CurrentPriceDollars2));
                RaisePropertyChanged(nameof(CurrentPriceCents2));
                RaisePropertyChanged(nameof(CurrentPriceCentsVisible2));
                RaisePropertyChanged(nameof(DiscountDesc2));
            }
        }

        /// <summary>
        /// Falls back to a single space, not an empty string, when there is no offer or its
        /// DisplayDiscountDesc is null or empty.
        /// </summary>
        public string DiscountDesc1
        {
            get
            {
                if (_subscriptionOffer1 != null)
                    return !string.IsNullOrEmpty(_subscriptionOffer1.DisplayDiscountDesc) ? _subscriptionOffer1.DisplayDiscountDesc : " ";
                return " ";
            }
        }

        /// <summary>
        /// Same single-space fallback as DiscountDesc1, applied to offer 2.
        /// </summary>
        public string DiscountDesc2
        {
            get
            {
                if (_subscriptionOffer2 != null)
                    return !string.IsNullOrEmpty(_subscriptionOffer2.DisplayDiscountDesc) ? _subscriptionOffer2.DisplayDiscountDesc : " ";
                return " ";
            }
        }

        /// <summary>
        /// Whole-dollar part of the regular price, e.g. 9.99 gives "9"; empty when no offer is set.
        /// </summary>
        public string OriginalPriceDollars1
        {
            get
            {
                if (_subscriptionOffer1 != null)
                {
                    var floorValue = Math.Floor(_subscriptionOffer1.Price);

                    return floorValue.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Cent part of the regular price as two digits: for 9.99 the fraction 0.99 rounds to 0.99
        /// and times 100 gives 99, so "99"; for 12.05 the value is 5 and D2 pads it to "05"; a
        /// whole price such as 10 gives "00".
        /// </summary>
        public string OriginalPriceCents1
        {
            get
            {
                if (_subscriptionOffer1 != null)
                {
                    var fraction = _subscriptionOffer1.Price - Math.Floor(_subscriptionOffer1.Price);
                    var roundedValue = decimal.Round(fraction, 2) * 100;

                    return ((int) roundedValue).ToString("D2");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// True only when the rounded cent value is non-zero, so 10.00 shows as "10" with the cents
        /// hidden while 10.49 shows its "49".
        /// </summary>
        public bool OriginalPriceCentsVisible1
        {
            get
            {
                if (_subscriptionOffer1 != null)
                {
                    var fraction = _subscriptionOffer1.Price - Math.Floor(_subscriptionOffer1.Price);
                    var roundedValue = decimal.Round(fraction, 2) * 100;

                    return roundedValue == decimal.Zero ? false : true;
                }

                return false;
            }
        }

        /// <summary>
        /// Whole-dollar part of offer 2's regular price; empty when offer 2 is null.
        /// </summary>
        public string OriginalPriceDollars2
        {
            get
            {
                if (_subscriptionOffer2 != null)
                {
                    var floorValue = Math.Floor(_subscriptionOffer2.Price);

                    return floorValue.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Two-digit cents of offer 2's regular price, computed the same way as
        /// OriginalPriceCents1.
        /// </summary>
        public string OriginalPriceCents2
        {
            get
            {
                if (_subscriptionOffer2 != null)
                {
                    var fraction = _subscriptionOffer2.Price - Math.Floor(_subscriptionOffer2.Price);
                    var roundedValue = decimal.Round(fraction, 2) * 100;

                    return ((int) roundedValue).ToString("D2");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Hides offer 2's regular cents when they round to zero.
        /// </summary>
        public bool OriginalPriceCentsVisible2
        {
            get
            {
                if (_subscriptionOffer2 != null)
                {
                    var fraction = _subscriptionOffer2.Price - Math.Floor(_subscriptionOffer2.Price);
                    var roundedValue = decimal.Round(fraction, 2) * 100;

                    return roundedValue == decimal.Zero ? false : true;
                }

                return false;
            }
        }

        /// <summary>
        /// Whole-dollar part of the price actually charged for offer 1: the introductory price when
        /// UsesIntroductory is set, otherwise the regular Price. If UsesIntroductory is set but
        /// IntroductoryPrice has no value, the result is empty rather than a fallback to Price.
        /// </summary>
        public string CurrentPriceDollars1
        {
            get
            {
                if (_subscriptionOffer1 != null)
                {
                    if (_subscriptionOffer1.UsesIntroductory)
                    {
                        if (_subscriptionOffer1 != null)
                        {
                            if (_subscriptionOffer1.IntroductoryPrice.HasValue)
                            {
                                var floorValue = Math.Floor(_subscriptionOffer1.IntroductoryPrice.Value);

                                return floorValue.ToString();
                            }

                            return string.Empty;
                        }

                        return string.Empty;
                    }

                    if (_subscriptionOffer1 != null)
                    {
                        var floorValue = Math.Floor(_subscriptionOffer1.Price);

                        return floorValue.ToString();
                    }

                    return string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Two-digit cents of the charged price for offer 1, with the same introductory-or-regular
        /// choice as CurrentPriceDollars1. E.g. UsesIntroductory with IntroductoryPrice 4.99 gives
        /// "99"; without UsesIntroductory and Price 20 gives "00".
        /// </summary>
        public string CurrentPriceCents1
        {
            get
            {
                if (_subscriptionOffer1 != null)
                {
                    if (_subscriptionOffer1.UsesIntroductory)
                    {
                        if (_subscriptionOffer1 != null)
                        {
                            if (_subscriptionOffer1.IntroductoryPrice.HasValue)
                            {
                                var fraction = _subscriptionOffer1.IntroductoryPrice.Value - Math.Floor(_subscriptionOffer1.IntroductoryPrice.Value);
                                var roundedValue = decimal.Round(fraction, 2) * 100;

                                return ((int) roundedValue).ToString("D2");
                            }

                            return string.Empty;
                        }

                        return string.Empty;
                    }

                    if (_subscriptionOffer1 != null)
                    {
                        var fraction = _subscriptionOffer1.Price - Math.Floor(_subscriptionOffer1.Price);
                        var roundedValue = decimal.Round(fraction, 2) * 100;

                        return ((int) roundedValue).ToString("D2");
                    }

                    return string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// False when there is no offer, when UsesIntroductory is set without an IntroductoryPrice,
        /// or when the chosen price has zero rounded cents; true otherwise.
        /// </summary>
        public bool CurrentPriceCentsVisible1
        {
            get
            {
                if (_subscriptionOffer1 != null)
                {
                    if (_subscriptionOffer1.UsesIntroductory)
                    {
                        if (_subscriptionOffer1 != null)
                        {
                            if (_subscriptionOffer1.IntroductoryPrice.HasValue)
                            {
                                var fraction = _subscriptionOffer1.IntroductoryPrice.Value - Math.Floor(_subscriptionOffer1.IntroductoryPrice.Value);
                                var roundedValue = decimal.Round(fraction, 2) * 100;

                                return roundedValue == decimal.Zero ? false : true;
                            }

                            return false;
                        }

                        return false;
                    }

                    if (_subscriptionOffer1 != null)
                    {
                        var fraction = _subscriptionOffer1.Price - Math.Floor(_subscriptionOffer1.Price);
                        var roundedValue = decimal.Round(fraction, 2) * 100;

                        return roundedValue == decimal.Zero ? false : true;
                    }

                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Offer 2 counterpart of CurrentPriceDollars1, with the same empty result when
        /// UsesIntroductory is set but IntroductoryPrice is missing.
        /// </summary>
        public string CurrentPriceDollars2
        {
            get
            {
                if (_subscriptionOffer2 != null)
                {
                    if (_subscriptionOffer2.UsesIntroductory)
                    {
                        if (_subscriptionOffer2 != null)
                        {
                            if (_subscriptionOffer2.IntroductoryPrice.HasValue)
                            {
                                var floorValue = Math.Floor(_subscriptionOffer2.IntroductoryPrice.Value);

                                return floorValue.ToString();
                            }

                            return string.Empty;
                        }

                        return string.Empty;
                    }

                    if (_subscriptionOffer2 != null)
                    {
                        var floorValue = Math.Floor(_subscriptionOffer2.Price);

                        return floorValue.ToString();
                    }

                    return string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Offer 2 counterpart of CurrentPriceCents1, following the same introductory-or-regular
        /// choice.
        /// </summary>
        public string CurrentPriceCents2
        {
            get
            {
                if (_subscriptionOffer2 != null)
                {
                    if (_subscriptionOffer2.UsesIntroductory)
                    {
                        if (_subscriptionOffer2 != null)
                        {
                            if (_subscriptionOffer2.IntroductoryPrice.HasValue)
                            {
                                var fraction = _subscriptionOffer2.IntroductoryPrice.Value - Math.Floor(_subscriptionOffer2.IntroductoryPrice.Value);
                                var roundedValue = decimal.Round(fraction, 2) * 100;

                                return ((int) roundedValue).ToString("D2");
                            }

                            return string.Empty;
                        }

                        return string.Empty;
                    }

                    if (_subscriptionOffer2 != null)
                    {
                        var fraction = _subscriptionOffer2.Price - Math.Floor(_subscriptionOffer2.Price);
                        var roundedValue = decimal.Round(fraction, 2) * 100;

                        return ((int) roundedValue).ToString("D2");
                    }

                    return string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Offer 2 counterpart of CurrentPriceCentsVisible1.
        /// </summary>
        public bool CurrentPriceCentsVisible2
        {
            get
            {
                if (_subscriptionOffer2 != null)
                {
                    if (_subscriptionOffer2.UsesIntroductory)
                    {
                        if (_subscriptionOffer2 != null)
                        {
                            if (_subscriptionOffer2.IntroductoryPrice.HasValue)
                            {
                                var fraction = _subscriptionOffer2.IntroductoryPrice.Value - Math.Floor(_subscriptionOffer2.IntroductoryPrice.Value);
                                var roundedValue = decimal.Round(fraction, 2) * 100;

                                return roundedValue == decimal.Zero ? false : true;
                            }

                            return false;
                        }

                        return false;
                    }

                    if (_subscriptionOffer2 != null)
                    {
                        var fraction = _subscriptionOffer2.Price - Math.Floor(_subscriptionOffer2.Price);
                        var roundedValue = decimal.Round(fraction, 2) * 100;

                        return roundedValue == decimal.Zero ? false : true;
                    }

                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Renewal and billing terms chosen by Device.RuntimePlatform; any platform other than iOS
        /// and Android gets only the currency sentence.
        /// </summary>
        public string JoinNowMessage
        {
            get
            {
                if (Device.RuntimePlatform == "iOS")
                    return "Subscription memberships are shown in US dollars(prices for non - United States customers will vary) and will be charged to your Apple ID account at the confirmation of purchase. Subscriptions automatically renew unless cancelled at least 24 - hours prior to the end of the current period. Subscriptions may be managed and auto-renewal may be turned off by going to your App Store account settings after purchase, but refunds will not be provided for any unused portion of the term, however, you can continue to use the service until the end of the period.";
                else if (Device.RuntimePlatform == "Android")
                    return "Subscription memberships are shown in US dollars (prices for non-United States customers will vary) and will be charged to your Google Play account at the confirmation of purchase. Subscriptions automatically renew unless cancelled at least 24-hours prior to the end of the current period.  Subscriptions may be managed and auto-renewal may be turned off by going to your Google Play account and cancelling the subscription after purchase, but refunds will not be provided for any unused portion of the term, however, you can continue to use the service until the end of the period.";

                return "Subscription memberships are shown in US dollars (prices for non-United States customers will vary).";
            }
        }

        /// <summary>
        /// Each read of the property builds a new SingleExecutionCommand. The purchase callback is
        /// handed to ValidateAccess together with three access states and the account-needed popup;
        /// when that callback runs, it buys offer 1 only if IsInternetConnectivity is true and
        /// otherwise does nothing.
        /// </summary>
        public ICommand Subscription1Command
        {
            get
            {
                return new SingleExecutionCommand(async () =>
                {
                    await ValidateAccess(new List<AccessStateEnum>
                        {
                            AccessStateEnum.Subscription,
                            AccessStateEnum.UserRegisteredTrial,
                            AccessStateEnum.UserRegisteredTrialExpired
                        },
                        ConstantHelper.NeedAccountToProceedPopup, async () =>
                        {
                            if (IsInternetConnectivity)
                                await Purchase(SubscriptionOffer1.StoreSubscriptionId);
                        });
                });
            }
        }

        /// <summary>
        /// Same flow as Subscription1Command, but buys offer 2's store ID.
        /// </summary>
        public ICommand Subscription2Command
        {
            get
            {
                return new SingleExecutionCommand(async () =>
                {
                    await ValidateAccess(new List<AccessStateEnum>
                        {
                            AccessStateEnum.Subscription,
                            AccessStateEnum.UserRegisteredTrial,
                            AccessStateEnum.UserRegisteredTrialExpired
                        },
                        ConstantHelper.NeedAccountToProceedPopup, async () =>
                        {
                            if (IsInternetConnectivity)
                                await Purchase(SubscriptionOffer2.StoreSubscriptionId);
                        });
                });
            }
        }

        /// <summary>
        /// Opens the privacy policy address from ConstantHelper with Device.OpenUri.
        /// </summary>
        public ICommand GoToPolicyCommand
        {
            get
            {
                return new SingleExecutionCommand(() => { Device.OpenUri(new Uri(ConstantHelper.PrivacyPolicyWebSite)); });
            }
        }

        #endregion

        #region -- Constructor region --

        /// <summary>
        /// Only stores the injected services; offers are not loaded until the page is navigated to.
        /// </summary>
        public JoinPageViewModel(INavigationService navigationService, IDataManager dataManager,
            IPurchaseRepository purchaseRepository, ITrackerService trackerService)
            : base(navigationService)
        {
            _dataManager = dataManager;
            _purchaseRepository = purchaseRepository;
            _trackerService = trackerService;
        }

        #endregion

        #region -- Private helpers region --

        /// <summary>
        /// Fetches offers and maps the first two onto the bound properties. When only one offer
        /// arrives, or none (null response, null list or empty list), each missing slot gets a new
        /// empty SubscriptionOffer, so the getters see a non-null offer and the previous one is
        /// replaced.
        /// </summary>
        private async Task Initialize()
        {
            _subscriptionOffers = await _dataManager.GetSubscriptionOffers();

            if (_subscriptionOffers?.SubscriptionOfferList?.Count > 0)
            {
                SubscriptionOffer1 = _subscriptionOffers.SubscriptionOfferList[0];
                if (_subscriptionOffers.SubscriptionOfferList.Count > 1)
                    SubscriptionOffer2 = _subscriptionOffers.SubscriptionOfferList[1];
                else
                    SubscriptionOffer2 = new SubscriptionOffer();
            }
            else
            {
                SubscriptionOffer1 = new SubscriptionOffer();
                SubscriptionOffer2 = new SubscriptionOffer();
            }
        }

        #endregion

        #region -- Overrides region --

        /// <summary>
        /// The override has to return void, so it is async void: offers load after the base call on
        /// every navigation to the page, and Prism does not wait for them.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await Initialize();
        }

        #endregion

        #region -- Private helpers region --

        /// <summary>
        /// Runs one store subscription purchase for productId and reports it to trackers, the local
        /// purchase repository and the API. Early failures and store exceptions hide the loader and
        /// usually alert; the finally block disconnects from the store on every exit path.
        /// </summary>
        private async Task Purchase(string productId)
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                // Zero by default. An ID containing "monthly" gets the span from now to the same
                // time next month (31 days if started mid-January), "yearly" gives 365 or 366
                // days, and any other ID stays zero.
                TimeSpan subscriptionTimeSpan = new TimeSpan();

                if (productId.Contains("monthly"))
                    subscriptionTimeSpan = DateTime.UtcNow.AddMonths(1) - DateTime.UtcNow;
                else if (productId.Contains("yearly"))
                    subscriptionTimeSpan = DateTime.UtcNow.AddYears(1) - DateTime.UtcNow;

                // The same parameter set goes with both the initiate and complete tracker events.
                var eventParameters = new Dictionary<string, string>
                {
                    { ConstantHelper.TrackerEvents.Parameters.PREMIUM_SERVICE_TYPE, productId },
                    { ConstantHelper.TrackerEvents.Parameters.TIME_PERIOD, subscriptionTimeSpan.ToString() },
                    { ConstantHelper.TrackerEvents.Parameters.CURRENT_DATE, DateTime.UtcNow.ToString() }
                };

                _trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_PREMIUM_INITIATE, eventParameters);

                LogHelper.Info($"Connecting to Store using ConnectAsync method. User: {Settings.Username}");

                // If connecting fails, the loader is hidden, an alert is shown and the method
                // returns; the finally block still disconnects.
                var connected = await CrossInAppBilling.Current.ConnectAsync(ItemType.Subscription);

                if (!connected)
                {
                    LogHelper.Error(null,
                        $"During connecting to Store occurred an error. ConnectAsync returned: false. User: {Settings.Username}");


                    DisplayErrorMessage();

                    return;
                }

                LogHelper.Info($"Successfully connected to Store. ConnectAsync returned: true. User: {Settings.Username}");

                LogHelper.Info($"Start buying {productId} for user: {Settings.Username} using PurchaseAsync");

                // Records who is buying what before the store call. These two settings are cleared
                // only after the API accepts the subscription or the user cancels in the store;
                // every other failure leaves them set.
                Settings.PurchasingUsername = Settings.Username;

                Settings.PurchasingProductId = productId;

                // Store errors arrive as InAppBillingPurchaseException and are handled in the
                // first catch; a null result is handled here as a failure.
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.Subscription, "apppayload");

                if (purchase == null)
                {
                    LogHelper.Error(null,
                        $"During buying PurchaseAsync returned object which is equal to null. There was attempt to buy subscription of type {productId} for {Settings.Username}");

                    DisplayErrorMessage();

                    return;
                }

                // The completion event is sent before the receipt is saved or posted, right after
                // the store returns a non-null purchase.
                _trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_PREMIUM_COMPLETE, eventParameters);

                // SingleOrDefault throws if two loaded offers share the ID, and that exception
                // ends in the general catch.
                var selectedSubscriptionOffer = _subscriptionOffers.SubscriptionOfferList.SingleOrDefault(item => item.StoreSubscriptionId == productId);

                // The reported price is the introductory price only when it has a value and
                // UsesIntroductory is set, and Price otherwise. E.g. Price 9.99 with
                // IntroductoryPrice 4.99 gives 4.99 when UsesIntroductory is true and 9.99 when it
                // is false.
                var subscriptionPrice = selectedSubscriptionOffer.IntroductoryPrice.HasValue ?
                    selectedSubscriptionOffer.UsesIntroductory ? decimal.ToDouble(selectedSubscriptionOffer.IntroductoryPrice.Value) :
                    decimal.ToDouble(selectedSubscriptionOffer.Price) :
                    decimal.ToDouble(selectedSubscriptionOffer.Price);

                var fbParams = new Dictionary<string, string>
                {
                    {"Currency type", "United States dollar" },
                    {"Price", subscriptionPrice.ToString() }
                };

                // The Facebook tracker is resolved from the Prism container at this point rather
                // than injected, and it logs the same price in USD.
                var container = ((PrismApplicationBase) App.Current).Container;
                var facebookTrackerService = container.Resolve<IFacebookTrackerService>();
                facebookTrackerService.LogPurchase(subscriptionPrice, "USD");

                LogHelper.Info($"After buying {productId} for {Settings.Username}, PurchaseAsync returned object which IS NOT " +
                               $"empty with state: {purchase.State}, token: {purchase.PurchaseToken}");

                // Stays null unless a local record was built, which decides whether one is deleted
                // after a successful post.
                UserPurchaseDbModel dbPurchase = null;

                try
                {
                    // The local save comes before the API post; purchases with an empty token are
                    // not stored, and a save error is only logged so the flow still posts.
                    if (!string.IsNullOrEmpty(purchase.PurchaseToken))
                    {
                        LogHelper.Info($"Saving purchase info to local database using SavePurchase. Subscription of type {productId} for {Settings.Username} " +
                                       $"with token: {purchase.PurchaseToken} and state: {purchase.State}");

                        dbPurchase = new UserPurchaseDbModel()
                        {
                            Id = purchase.Id,
                            Username = Settings.Username,
                            ProductId = purchase.ProductId,
                            PurchaseToken = purchase.PurchaseToken,
                            TransactionDateUtc = purchase.TransactionDateUtc
                        };

                        _purchaseRepository.SavePurchase(dbPurchase);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }

                // Stored even when the token is empty or the local save failed.
                Settings.SubscriptionToken = purchase.PurchaseToken;

                // Pay type is Google on Android and Apple on every other platform.
                var subscriptionInfo = new SubscriptionInfoApiModel
                {
                    StoreSubscriptionPayType = Device.RuntimePlatform == Device.Android ? ConstantHelper.Google : ConstantHelper.Apple,
                    StoreSubscriptionId = productId,
                    StoreSubscriptionToken = purchase.PurchaseToken
                };

                LogHelper.Info($"Start posting subscription of type {productId} with token {purchase.PurchaseToken} " +
                               $"for {Settings.Username} with state {purchase.State} using PostSubscriptionInfo");

                // A false result does not stop the flow: access refresh and navigation below still
                // run.
                var postSubscriptionResult = await _dataManager.PostSubscriptionInfo(subscriptionInfo);

                if (postSubscriptionResult)
                {
                    LogHelper.Info($"Successfully posted subscription for {Settings.Username} of type " +
                                   $"{productId} with token: {purchase.PurchaseToken}, state: {purchase.State}. PostSubscriptionInfo " +
                                   "returned: true");

                    // Only a successful post clears the pending-purchase settings and removes the
                    // local record; a deletion error is just logged.
                    Settings.PurchasingUsername = string.Empty;
                    Settings.PurchasingProductId = string.Empty;

                    if (dbPurchase != null)
                    {
                        try
                        {
                            LogHelper.Info($"Deleting purchase info of type {productId} from local database for " +
                                           $"{Settings.Username} with token: {purchase.PurchaseToken}, state: {purchase.State} using " +
                                           $"DeletePurchase");

                            _purchaseRepository.DeletePurchase(dbPurchase);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(ex);
                        }
                    }
                }
                else
                {
                    LogHelper.Error(null, $"Data manager returned false during posting subscription of type " +
                                          $"{productId} for {Settings.Username} with token: {purchase.PurchaseToken}, state: {purchase.State}. " +
                                          "PostSubscriptionInfo returned: false");

                    // not showing error message if API responded with false because in other case
                    // user may purchase subscription twice
                }

                LogHelper.Info($"Refreshing access state for {Settings.Username}");

                // Access state is refreshed whether or not the post succeeded, and the loader is
                // hidden before navigation.
                await AccessManager.UpdateAccessState();

                UserDialogs.Instance.HideLoading();

                // Resets navigation to the menu, navigation and account view models, with the
                // subscription details page passed as deepNavigation.
                await NavigationService.ResetNavigation<MenuPageViewModel, NavigationPageViewModel, AccountPageViewModel>
                (deepNavigation: new[] { typeof(SubscriptionDetailsPageViewModel).FullName });
            }
            catch (InAppBillingPurchaseException ex)
            {
                // A user cancel hides the loader without an alert; every other store error shows
                // the generic alert.
                var showError = ex.PurchaseError != PurchaseError.UserCancelled;

                DisplayErrorMessage(showError);

                if (ex.PurchaseError == PurchaseError.UserCancelled)
                {
                    // stop not completed purchases waiting in case when user has chosen the subscription already
                    // but decided to choose another one at the last step

                    Settings.PurchasingUsername = string.Empty;
                    Settings.PurchasingProductId = string.Empty;
                }

                LogHelper.Error(ex);
            }
            catch (Exception ex)
            {
                // Any other failure, including a repository or tracker exception outside the inner
                // try blocks, hides the loader and alerts, and leaves the pending-purchase
                // settings as they are.
                DisplayErrorMessage();

                LogHelper.Error(ex);
            }
            finally
            {
                // Runs after the early returns as well as after both catch blocks.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        /// <summary>
        /// Always hides the loader, so even a silent cancel leaves no spinner; pass false to skip
        /// the alert.
        /// </summary>
        private void DisplayErrorMessage(bool displayMessage = true)
        {
            UserDialogs.Instance.HideLoading();

            if (displayMessage)
            {
                UserDialogs.Instance.Alert("Something went wrong. Please try again later.");
            }
        }

        #endregion
    }
}
