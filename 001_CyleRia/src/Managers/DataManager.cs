/*
 * Serves as the app's data layer between view models, the backend REST API and local repositories
 * for filters and purchases. Most backend calls go through _apiService.Request with RefreshToken
 * as the refresh callback, and RefreshToken renews the access token kept in Settings by logging in
 * again as the user or as the device. Filter data is read from the local repositories and also
 * refreshed from the API in the background, so callers get a cached result first and an updated
 * one later. Login methods share one private call that strips quotes from the token and stores it
 * with a 24-hour expiry. Support messages go to a separate help-desk client with optional log
 * uploads, and VerifySubscriptionAsync matches a store purchase to a pending subscription and
 * reports it to the backend.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Prism.Ioc;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Repositories;
using CyleRia.Contracts.Services;
using CyleRia.Helpers;
using CyleRia.Helpers.Mappers;
using CyleRia.Models.Api;
using CyleRia.Models.Api.Zendesk;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Managers
{
    /// <summary>
    /// Implements IDataManager; apart from the help-desk client and Password, all state lives in
    /// Settings and in the injected repositories, so instances share login state through Settings.
    /// </summary>
    public class DataManager : IDataManager
    {
        private readonly IApiService _apiService;
        private readonly DownloadManager _downloadManager;
        private readonly IPurchaseRepository _purchaseRepository;
        private readonly ITrackerService _trackerService;
        /// <summary>
        /// Refit proxy for the app backend, built once in the constructor with its own HttpClient
        /// rather than injected.
        /// </summary>
        private readonly IRefitService _refitService;
        /// <summary>
        /// Not readonly because SendSupportMessage builds it on first use and keeps it for later
        /// calls.
        /// </summary>
        private IZendeskApiService _zendeskApiService;

        private readonly IFilterRepository _filterRepository;
        private readonly IDownloadsFilterRepository _downloadsFilterRepository;

        public DataManager(IApiService apiService, IFilterRepository filterRepository, IDownloadsFilterRepository downloadsFilterRepository,
            DownloadManager downloadManager, IPurchaseRepository purchaseRepository, ITrackerService trackerService)
        {
            _purchaseRepository = purchaseRepository;

            _apiService = apiService;
            _downloadManager = downloadManager;
            _trackerService = trackerService;

            // Nulls and default values are left out of serialized request bodies, so a field set
            // to null, 0 or false is not sent at all; the base address and timeout come from
            // ConstantHelper.
            _refitService = RestService.For<IRefitService>(new HttpClient(new CustomHttpHandler())
            {
                BaseAddress = new Uri(ConstantHelper.BaseApiUrl),
                Timeout = TimeSpan.FromSeconds(ConstantHelper.RequestTimeout)
            }, new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer(new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                })
            });

            _filterRepository = filterRepository;
            _downloadsFilterRepository = downloadsFilterRepository;
        }

        /// <summary>
        /// Plain-text password of the current session; RefreshToken prefers it over
        /// Settings.Password.
        /// </summary>
        private string _password;
        public string Password
        {
            get => _password;
            // Copies the value into Settings only while LoginAutomatically is on, so Login(bool,
            // ...) must set that flag before assigning Password.
            set
            {
                if (Settings.LoginAutomatically)
                {
                    Settings.Password = value;
                }

                _password = value;
            }
        }

        /// <summary>
        /// Starts the background refresh first and then hands over the locally stored filter, so
        /// callBack can run twice: with the cached filter here, and again with the API-derived
        /// filter once the request finishes.
        /// </summary>
        public void GetFilters(Action<FilterModel> callBack, FilterTargetTypeEnum targetType)
        {
            LogHelper.Debug();
            // Not awaited; UpdateFilterFromApi is async void, so this returns as soon as the
            // request starts and errors inside it do not reach this caller.
            UpdateFilterFromApi(callBack);

            // Passes selectedOnly false, so all stored options come back, not just the selected
            // ones.
            var filter = GetFilters(false, targetType);
            callBack(filter);
        }

        /// <summary>
        /// Fetches the filter set on a worker thread, maps it, and stores it in both filter
        /// repositories before reporting it.
        /// </summary>
        private async void UpdateFilterFromApi(Action<FilterModel> callBack)
        {
            LogHelper.Debug("Started");
            FilterModel filter = null;
            FilterSetApiModel filterApi = null;
            await Task.Run(async () =>
            {
                // The mapping runs inside the same Task.Run, so it also runs for a null response.
                filterApi = await _apiService.Request(() => _refitService.GetFilters(), RefreshToken);
                filter = FilterMapper.FilterSetModelApiToFilterModel(filterApi);
            });

            // Only a non-null response is saved, so a failed request leaves the stored options
            // unchanged.
            if (filterApi != null)
            {
                _filterRepository.InsertOrUpdateFilterOptions(filterApi);
                // Sort options are stored only through _filterRepository;
                // _downloadsFilterRepository receives the filter options alone.
                _filterRepository.InsertOrUpdateSortingOptions(FilterMapper.SortOptionsApiToSortOptionsDb(filterApi.SortOptions));

                _downloadsFilterRepository.InsertOrUpdateFilterOptions(filterApi);
            }

            LogHelper.Debug("Finished");
            // Runs even when the request produced nothing, handing the caller whatever the mapper
            // returned for that case.
            callBack(filter);
        }

        public void SaveAllClassesFilterState(FilterModel filter)
        {
            LogHelper.Debug();
            _filterRepository.SaveFilterState(filter, FilterTargetTypeEnum.AllClasses);
        }

        /// <summary>
        /// Loads the selected-only All Classes filter, clears its choices and saves it back.
        /// </summary>
        public void ClearClassesFilter()
        {
            LogHelper.Debug();
            var filter = GetSelectedFilters(FilterTargetTypeEnum.AllClasses);
            if (filter != null)
            {
                if (filter.FilterCategories != null)
                {
                    foreach (var category in filter.FilterCategories)
                    {
                        // Only the Level, Intensity, Style and Teacher categories are cleared;
                        // options in any other category keep their selection.
                        if (category.FilterOptions != null && (category.Type == FilterType.Level ||
                                                               category.Type == FilterType.Intensity ||
                                                               category.Type == FilterType.Style ||
                                                               category.Type == FilterType.Teacher))
                        {
                            // The Select lambda sets IsSelected as a side effect, and ToList
                            // forces it to run for each option; without ToList nothing would be
                            // changed.
                            category.FilterOptions = category.FilterOptions
                                .Select(i => { i.IsSelected = false; return i; }).ToList();
                        }
                    }
                }

                if (filter.FilterFocuseGroups != null)
                {
                    foreach (var category in filter.FilterFocuseGroups)
                    {
                        // Every focus group is cleared with no type check, and its FilterOptions
                        // is read without a null check.
                        category.FilterOptions = category.FilterOptions
                            .Select(i => { i.IsSelected = false; return i; }).ToList();
                    }

                    // Assigns a new list object holding the same, already cleared, group objects.
                    filter.FilterFocuseGroups = new List<FilterCategoryModel>(filter.FilterFocuseGroups);
                }

                // Both length bounds go to -1, all three media kinds are included again and the
                // keyword search is emptied.
                filter.MinLength = -1;
                filter.MaxLength = -1;
                filter.IncludeAudio = true;
                filter.IncludeVideo = true;
                filter.IncludeAudioWithSlides = true;
                filter.KeywordSearch = string.Empty;
            }
            // Called even when GetSelectedFilters returned null, so null is passed on to the
            // repository.
            SaveAllClassesFilterState(filter);
        }


        public void SaveFavoritesFilterState(FilterModel filter)
        {
            LogHelper.Debug();
            _filterRepository.SaveFilterState(filter, FilterTargetTypeEnum.Favorites);
        }

        /// <summary>
        /// Maps the filter to the API request with the favorites flag and sort type, and returns
        /// mapped classes with paging details.
        /// </summary>
        public async Task<(List<ClassModel> yogaClasses, int pageIndex, int pageSize, int totalPages, int count)>
            GetClasses(FilterModel filter, string sortType, bool favoritesOnly = false, int page = 0, int countPerPage = 20)
        {
            LogHelper.Debug(@"Started");

            List<ClassModel> items = new List<ClassModel>();
            if (filter != null)
            {
                var apiFilter = FilterMapper.FilterModelToClassFiltersApiModel(filter, favoritesOnly);
                apiFilter.SortType = sortType;

                var response = await _apiService.Request(() => _refitService.GetClasses(apiFilter, page, countPerPage),
                    RefreshToken);

                // A response without a Classes list is handled like a failed request.
                if (response?.Classes != null)
                {
                    items = Mapper.ClassesApiToClasses(response.Classes);
                    LogHelper.Debug(@"Finished");

                    // Each missing paging field becomes -1; for example PageNum 2, NumPerPage 20,
                    // TotalPages null and TotalClasses 37 give (items, 2, 20, -1, 37).
                    return (
                        items,
                        response.PageNum ?? -1,
                        response.NumPerPage ?? -1,
                        response.TotalPages ?? -1,
                        response.TotalClasses ?? -1);
                }
            }

            // Reached when filter is null or no classes came back: an empty list and -1 for all
            // four numbers.
            return (items, -1, -1, -1, -1);
        }

        public FilterModel GetSelectedFilters(FilterTargetTypeEnum targetType)
        {
            return GetFilters(true, targetType);
        }

        /// <summary>
        /// Builds a FilterModel from the stored parameters for targetType, then adds the stored
        /// options, restricted to selected ones when selectedOnly is true.
        /// </summary>
        private FilterModel GetFilters(bool selectedOnly, FilterTargetTypeEnum targetType)
        {
            LogHelper.Debug(targetType.ToString());
            FilterModel filter = new FilterModel();

            filter = FilterMapper.FilterParametersDbModelToFilterModel(_filterRepository.GetFilterParameters(targetType), filter);

            var filterOptions = _filterRepository.GetFilterOptions(targetType, selectedOnly);
            // With no options stored the whole result is null, and the parameters loaded above are
            // dropped.
            filter = filterOptions != null
                ? FilterMapper.FilterOptionsItemDbModelToFilterModel(filterOptions, filter)
                : null;

            return filter;
        }

        /// <summary>
        /// Returns stored sort options mapped for targetType, fetching and storing them from the
        /// API only when the stored list is empty.
        /// </summary>
        public async Task<List<SortOptionModel>> GetSortingOptions(FilterTargetTypeEnum targetType)
        {
            LogHelper.Debug();
            var sortingOptions = _filterRepository.GetSortingOptions();
            // A null list does not match here, because null?.Count == 0 is false, so only an empty
            // list triggers the API call and null goes straight to the mapper.
            if (sortingOptions?.Count == 0)
            {
                var filter = await _apiService.Request(() => _refitService.GetFilters(), RefreshToken);
                if (filter == null)
                {
                    // An API failure gives an empty list and stores nothing.
                    return new List<SortOptionModel>();
                }

                sortingOptions = filter.SortOptions != null
                    ? FilterMapper.SortOptionsApiToSortOptionsDb(filter.SortOptions)
                    : null;

                // Filter options are saved as well, since the same response carries them.
                _filterRepository.InsertOrUpdateFilterOptions(filter);
                // Stores null when the response had no SortOptions.
                _filterRepository.InsertOrUpdateSortingOptions(sortingOptions);
            }

            return FilterMapper.SortOptionsDbToSortOptions(sortingOptions, targetType);
        }

        public void SaveAllClassesSelectedSortOption(SortOptionModel sortOption)
        {
            LogHelper.Debug();
            _filterRepository.UpdateSortingOptionState(sortOption, FilterTargetTypeEnum.AllClasses);
        }

        public void SaveFavoritesSelectedSortOption(SortOptionModel sortOption)
        {
            LogHelper.Debug();
            _filterRepository.UpdateSortingOptionState(sortOption, FilterTargetTypeEnum.Favorites);
        }


        /// <summary>
        /// Returns null when the request fails.
        /// </summary>
        public async Task<ClassModel> GetClassDetails(int id)
        {
            LogHelper.Debug(id.ToString());
            var classApi = await _apiService.Request(() => _refitService.GetClassDetails(id), RefreshToken);

            return classApi != null ? Mapper.ClassApiModelToClassModel(classApi) : null;
        }

        /// <summary>
        /// Passes the backend's result straight through.
        /// </summary>
        public async Task<bool> LogMedia(int classId, string mediatype)
        {
            return await _apiService.Request(() => _refitService.MediaLog(classId, mediatype), RefreshToken);
        }

        public async Task<bool> SaveNotes(int parentId, string notes)
        {
            LogHelper.Debug($"parent id: {parentId} notes: {notes}");
            // The anonymous body is serialized with the property names ParentId and Notes as
            // written, because the serializer settings set no naming policy.
            return await _apiService.Request(() => _refitService.PostNotes(new { ParentId = parentId, Notes = notes }), RefreshToken);
        }

        public async Task<bool> PostReview(ReviewModel review, int parentId)
        {
            LogHelper.Debug(parentId.ToString());
            return await _apiService.Request(() => _refitService.PostReview(Mapper.ReviewModelToReviewApiModel(review, parentId)), RefreshToken);
        }

        public async Task<bool> PostComment(ReviewModel review, int parentId)
        {
            LogHelper.Debug(parentId.ToString());
            return await _apiService.Request(() => _refitService.PostComment(Mapper.ReviewModelToReviewCommentApiModel(review, parentId)), RefreshToken);
        }

        public async Task<List<ProgramCategoryModel>> GetProgramCategories()
        {
            LogHelper.Debug();
            var collection = await _apiService.Request(() => _refitService.GetProgramCategories(), RefreshToken);

            return collection != null ? Mapper.ListProgramCategoryApiModelToListProgramCategoryModels(collection) : null;
        }

        /// <summary>
        /// With a category id only that category's programs are requested; without one, all
        /// programs are; either way null means failure.
        /// </summary>
        public async Task<List<ProgramModel>> GetPrograms(int? idCategory = null)
        {
            LogHelper.Debug(idCategory.ToString());
            ProgramCollectionApiModel collection = idCategory.HasValue ?
                await _apiService.Request(() => _refitService.GetProgramsByCategory(idCategory.Value), RefreshToken)
                    : await _apiService.Request(() => _refitService.GetAllPrograms(), RefreshToken);

            return collection != null ? Mapper.ProgramCollectionApiModelToListProgramModels(collection) : null;
        }

        public async Task<ProgramModel> GetProgramDetails(int id)
        {
            LogHelper.Debug(id.ToString());
            // The type argument is given explicitly here; the result is still null on failure.
            var program = await _apiService.Request<ProgramApiModel>(() => _refitService.GetProgramDetails(id), RefreshToken);
            return program != null ? Mapper.ProgramApiModelToProgramModel(program) : null;
        }

        /// <summary>
        /// Sends a one-item list to the same endpoint RemoveFromFavorite uses for batches.
        /// </summary>
        public async Task<bool> PostIsFavorite(int id, bool isFavorite)
        {
            LogHelper.Debug($"id: {id}, is favorite: {isFavorite}");
            var request = new List<FavoriteApiModel>
            {
                new FavoriteApiModel
                {
                    ParentId = id,
                    IsFavorite = isFavorite
                }
            };

            return await  _apiService.Request(() => _refitService.PostFavorites(request), RefreshToken);

        }

        /// <summary>
        /// Unmarks all given classes in one request, keyed by ParentId rather than class id.
        /// </summary>
        public async Task<bool> RemoveFromFavorite(List<ClassModel> classes)
        {
            LogHelper.Debug(classes?.Count.ToString());
            // Null or empty input counts as success and makes no request.
            if (classes == null || classes.Count == 0)
            {
                return true;
            }

            var request = classes.Select(c => new FavoriteApiModel() { ParentId = c.ParentId, IsFavorite = false }).ToList();
            return await _apiService.Request(() => _refitService.PostFavorites(request), RefreshToken);

        }

        public async Task<(List<ClassCategoryModel> ClassCategories, List<ProgramCategoryModel> ProgramCategories)> GetHomePageData()
        {
            // Asks for the page by the fixed name "Home Page".
            var homePage = await _apiService.Request(() => _refitService.HomePageDetails("Home Page"), RefreshToken);

            // The whole result is (null, null) when class listings are missing, but missing
            // program listings still go to the mapper.
            if (homePage == null || homePage.PageClassListings == null)
            {
                return (null, null);
            }

            var classCategories = Mapper.ClassCategoriesApiModelToClassCategoriesModel(homePage.PageClassListings);
            var programCategories = Mapper.ProgramCategoriesApiModelToProgramCategoriesModel(homePage.PageProgramListings);
            return (classCategories, programCategories);
        }

        public async Task<bool> SubscribeForChallenge(int programId, string email)
        {
            return await _apiService.Request(() => _refitService.SubscribeForCallenge(programId, email), RefreshToken);
        }

        /// <summary>
        /// No refresh callback is passed, so registering the device does not try to obtain a token
        /// first.
        /// </summary>
        public async Task<bool> RegisterDevice()
        {
            var body = new { deviceType = DeviceInfoHelper.DeviceType, deviceId = DeviceInfoHelper.DeviceId, deviceInfo = DeviceInfoHelper.DeviceInfo, osVersion = DeviceInfoHelper.OsVersion };
            var response = await _apiService.Request<string>(() => _refitService.RegisterDevice(body));
            // Only the exact string "Success" counts; any other response, including null, gives
            // false.
            if (response == "Success")
                return true;
            else
                return false;
        }

        public async Task<DeviceInfoApiModel> GetDeviceInfo()
        {
            // Called like the private Login: no refresh callback and true as the third argument.
            return await _apiService.Request(() => _refitService.GetDeviceInfo(DeviceInfoHelper.DeviceType, DeviceInfoHelper.DeviceId), null, true);
        }

        /// <summary>
        /// Falls back to (Unknown, 0) when the request fails or the access mode string is blank.
        /// </summary>
        public async Task<(AccessStateEnum accessState, double daysRemaining)> GetAccessMode()
        {
            var accesssInfo = await _apiService.Request(() => _refitService.GetAccessMode(), RefreshToken);
            if (accesssInfo != null && !string.IsNullOrWhiteSpace(accesssInfo.AccessMode))
            {

                return (Mapper.AccessModeStringToEnum(accesssInfo.AccessMode), accesssInfo.TrialDaysRemaining);
            }

            return (AccessStateEnum.Unknown, 0);
        }

        /// <summary>
        /// Registers a new user with a device-level token, since the user has no token of their own
        /// yet.
        /// </summary>
        public async Task<bool> Register(UserModel user)
        {
            string deviceToken = string.Empty;
            // With no username but a stored token, the stored token is a device login token and is
            // reused.
            if (string.IsNullOrWhiteSpace(Settings.Username) && !string.IsNullOrWhiteSpace(Settings.PrivateAccessToken))
            {
                deviceToken = Settings.PrivateAccessToken;
            }
            else
            {
                // register user with device so need to first get device login token
                deviceToken = await Login(ConstantHelper.DeviceUsername, string.Empty, false);            // don't save any tokens
            }

            return await _apiService.Request(() => _refitService.Register(Mapper.UserModelToUserApiModel(user), deviceToken), RefreshToken);
        }

        /// <summary>
        /// Logs in as the device, saving the token, and records the tracker event only when a token
        /// came back.
        /// </summary>
        public async Task<string> Login()
        {
            // Save Device Login Action
            var token = await Login(ConstantHelper.DeviceUsername, string.Empty, true);
            if (!string.IsNullOrEmpty(token))
            {
                this._trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_TRAIL_FIVEDAY);
            }

            return token;
        }

        /// <summary>
        /// Logs in as a user; on success records tracker events and stores the login choices, on
        /// failure returns an empty string instead of null.
        /// </summary>
        public async Task<string> Login(bool loginAutomatically, string username, string password)
        {
            var token = await Login(username, password);
            if (!string.IsNullOrWhiteSpace(token))
            {
                // Save Username/Password Login
                this._trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_USERNAME_SIGNIN);

                // Runs after the token has been saved, so this request already uses the new user
                // token.
                var accessMode = await GetAccessMode();
                if (accessMode.accessState == AccessStateEnum.UserRegisteredTrial 
                    || accessMode.accessState == AccessStateEnum.UserRegisteredTrialExpired)
                {
                    this._trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_TRAIL_FIFTEENDAY);
                }

                // Must come before the Password assignment, since the setter reads this flag to
                // decide whether to keep the password in Settings.
                Settings.LoginAutomatically = loginAutomatically;
                Settings.Username = username;

                Password = password; 

                // Also clears any password kept from an earlier automatic login, which the setter
                // would not overwrite.
                if (!loginAutomatically)
                {
                    Settings.Password = string.Empty;
                }
            }
            else
            {
                token = string.Empty;
            }

            return token;
        }

        /// <summary>
        /// Shared login request for user and device logins; returns null on failure and otherwise
        /// the token with its quotes removed.
        /// </summary>
        private async Task<string> Login(string username, string password, bool saveToken = true)
        {
            var token = await _apiService.Request(() => _refitService.Login(username, password, DeviceInfoHelper.DeviceType, DeviceInfoHelper.DeviceId), null, true);

            // The text "Device Not Registered" comes back in place of a token and is treated as a
            // failure.
            if (token == null || token == "Device Not Registered")
            {
                return null;
            }

            // Removes every double quote, so a body of "abc" in quotes becomes abc; a body that is
            // just two quotes becomes an empty string and is then neither saved nor treated as
            // null.
            token = token.Replace("\"", "");

            if (saveToken && !string.IsNullOrWhiteSpace(token))
            {
                Settings.PrivateAccessToken = token;
                // Expiry is set locally to 24 hours from now, not read from the server;
                // RefreshToken depends on this value.
                Settings.TokenExpirationDate = DateTime.UtcNow.AddHours(24);
            }

            return token;
        }

        //UserInfo
        public async Task<UserModel> GetUserInfo()
        {
            var user = await _apiService.Request(() => _refitService.GetUserInfo(), RefreshToken);
            return user != null ? Mapper.UserApiModelToUserModel(user) : null;
        }

        public async Task<bool> UpdateUserInfo(UserModel user)
        {
            return await _apiService.Request(() => _refitService.UpdateUserInfo(Mapper.UserModelToUserApiModel(user)), RefreshToken);
        }

        public async Task<bool> ChangePassword(string oldPassword, string newPassword)
        {
            return await _apiService.Request(() => _refitService.ChangePassword(oldPassword, newPassword), RefreshToken);
        }


        //User Subscription
        public async Task<SubscriptionInfoApiModel> GetSubscriptionInfo()
        {
            return await _apiService.Request(() => _refitService.GetSubscriptionInfo(), RefreshToken);
        }

        public async Task<bool> PostSubscriptionInfo(SubscriptionInfoApiModel subscriptionInfo)
        {
            return await _apiService.Request(() => _refitService.PostSubscriptionInfo(subscriptionInfo), RefreshToken);
        }

        public async Task<SubscriptionOffersApiModel> GetSubscriptionOffers()
        {
            return await _apiService.Request(() => _refitService.GetSubscriptionOffers(), RefreshToken);
        }

        /// <summary>
        /// Renews the token when forced, when none is stored, or when it expires within the next
        /// hour.
        /// </summary>
        private async Task RefreshToken(bool forceRefresh = false)
        {
            // For example, a token saved 23.5 hours ago expires in 30 minutes, which is inside the
            // one-hour window, so it is renewed.
            if (forceRefresh || (Settings.TokenExpirationDate < DateTime.UtcNow.AddHours(1) || string.IsNullOrWhiteSpace(Settings.PrivateAccessToken)))
            {
                // The in-memory password wins; the stored one is used only when the session has
                // none.
                var password = string.IsNullOrWhiteSpace(Password) ? Settings.Password : Password;
                // Without any password the app falls back to a device login.
                if (string.IsNullOrWhiteSpace(password))
                {
                    if (string.IsNullOrEmpty(await Login()))
                    {
                        LogHelper.Error(new Exception("Refresh Token - Failed to get new token for device login"), $"Device ID={DeviceInfoHelper.DeviceId}");
                    }
                }
                else
                {
                    // User logins reuse Settings.Username and always save the new token.
                    if (string.IsNullOrEmpty(await Login(Settings.Username, password, true)))
                    {
                        LogHelper.Error(new Exception("Refresh Token - Failed to get new token for user login"), $"Device ID={DeviceInfoHelper.DeviceId}");
                        // The alert is sent to the main thread because this method can run from
                        // background request code.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.Alert("Failed to login your user! You may have changed your password or username. Restart the app and login again.");
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Creates a help-desk ticket from the contact form, optionally with up to three log files
        /// attached, and returns the result of the create request.
        /// </summary>
        public async Task<bool> SendSupportMessage(ContactMessageModel contactMessageModel)
        {
            // Fixed ASCII credential bytes, turned into a Base64 Basic authorization header below.
            var tokenAuth = Encoding.ASCII.GetBytes("support@helpdesk.example/token:ZENDESK_API_TOKEN");

            // The client and its header are built once and reused on later calls.
            if (_zendeskApiService == null)
            {
                var httpClient = new HttpClient()
                {
                    BaseAddress = new Uri(ConstantHelper.BaseZendeskUrl),
                    Timeout = TimeSpan.FromSeconds(ConstantHelper.RequestTimeout)
                };
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(tokenAuth));
                _zendeskApiService = RestService.For<IZendeskApiService>(httpClient);
            }

            AttachmentResponseApiModel response = null;
            // The other logs join the first upload by its token; without that upload they are not sent.
            if (contactMessageModel.IsIncludeDebugInfo)
            {
                var bytes = LogHelper.GetCurrentLogBytes();
                if (bytes != null)
                {
                    // Requests to the help-desk client pass no refresh callback, since they do not
                    // use the app's token.
                    response = await _apiService.Request(() => _zendeskApiService.FirstAttachment(new ByteArrayPart(bytes, "CurrentSessionLoger.log"), "CurrentSessionLoger.log"));
                }

                // The same bytes variable is reused for each log, so each null check applies only
                // to the log just read.
                bytes = LogHelper.GetLastSessionLogBytes();
                if (bytes != null && response != null)
                {
                    await _apiService.Request(() =>
                        _zendeskApiService.AdditionalAttachment(new ByteArrayPart(bytes, "LastSessionLoger.log"),
                            "LastSessionLoger.log", response.upload.token));
                }

                bytes = LogHelper.GetPermanentLogBytes();
                if (bytes != null && response != null)
                {
                    await _apiService.Request(() =>
                        _zendeskApiService.AdditionalAttachment(new ByteArrayPart(bytes, "PermanentLogger.log"),
                            "PermanentLogger.log", response.upload.token));
                }
            }

            var ticket = new TicketApiModel()
            {
                ticket = new TicketApiModel.Ticket()
                {
                    subject = contactMessageModel.Subject,
                    comment = new TicketApiModel.Comment()
                    {
                        body = contactMessageModel.Message
                    },
                    requester = new TicketApiModel.Requester()
                    {
                        name = contactMessageModel.Name,
                        email = contactMessageModel.Email,
                    }
                }
            };

            if (response != null)
            {
                // Only the first upload token is listed; the other logs were attached under that
                // same token.
                ticket.ticket.comment.uploads = new List<string>();
                ticket.ticket.comment.uploads.Add(response.upload.token);
            }

            ticket.ticket.custom_fields = new List<TicketApiModel.Custom_Field>();
            // Stays an empty string on any platform other than Android or iOS.
            string deviceOS = "";
            var platformtype = Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform;
            switch (platformtype)
            {
                case Plugin.DeviceInfo.Abstractions.Platform.Android:
                    deviceOS = "Android";
                    break;
                case Plugin.DeviceInfo.Abstractions.Platform.iOS:
                    deviceOS = "iOS";
                    break;
            }
            string deviceHardwareName = Plugin.DeviceInfo.CrossDeviceInfo.Current.DeviceName;
            string platformVersion = Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
            // The three fixed custom-field ids receive the OS name, the hardware name and the
            // platform version, in that order.
            ticket.ticket.custom_fields.Add(new TicketApiModel.Custom_Field() { id = 360029550171, value = deviceOS });
            ticket.ticket.custom_fields.Add(new TicketApiModel.Custom_Field() { id = 360029689871, value = deviceHardwareName });
            ticket.ticket.custom_fields.Add(new TicketApiModel.Custom_Field() { id = 360029619992, value = platformVersion });

            return await _apiService.Request(() => _zendeskApiService.CreateTicket(ticket));
        }

        /// <summary>
        /// Finishes a pending store purchase: finds it in the store history, posts it to the
        /// backend and updates the access state.
        /// </summary>
        public async Task VerifySubscriptionAsync()
        {
            // Gets the access manager from the app's container instead of through the constructor.
            var container = (Xamarin.Forms.Application.Current as App).Container;
            var accessManager = container.Resolve<IAccessManager>();

            // Runs only when a purchase is pending for the user now logged in and that user is in
            // a trial or an expired trial; otherwise it does nothing.
            if (!string.IsNullOrEmpty(Settings.PurchasingUsername) &&
                Settings.PurchasingUsername == Settings.Username &&
                (accessManager.AccessState == AccessStateEnum.UserRegisteredTrial
                 || accessManager.AccessState == AccessStateEnum.UserRegisteredTrialExpired))
            {
                try
                {
                    IEnumerable<InAppBillingPurchase> purchases = null;

                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                    {
                        LogHelper.Info(@"Start restoring subscription for " +
                                       $"{Settings.PurchasingUsername}. Connecting to Store using ConnectAsync");
                        // Disconnects first so the billing connection is opened fresh for
                        // subscription items.
                        await CrossInAppBilling.Current.DisconnectAsync();
                        await CrossInAppBilling.Current.ConnectAsync(ItemType.Subscription);

                        LogHelper.Info(
                            $"Getting list of purchases using GetPurchasesAsync for {Settings.PurchasingUsername}");
                        purchases =
                            await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                    }
                    else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    {
                        // On iOS purchases are read through IPurchaseHistoryService instead of the
                        // billing plugin.
                        var purchaseHistoryService = (Xamarin.Forms.Application.Current as App).Container.Resolve<IPurchaseHistoryService>();
                        LogHelper.Info(
                            $"Getting list of purchases using GetPurchasesHistoryAsync for {Settings.PurchasingUsername}");
                        purchases = await purchaseHistoryService.GetPurchasesHistoryAsync();
                    }

                    LogHelper.Info(
                        $"Filtering list of purchases for {Settings.PurchasingUsername} to find specific purchase");
                    // On any other platform purchases stays null, so purchase is null and the
                    // not-found branch clears the pending state.
                    var savedProductId = Settings.PurchasingProductId;
                    // Keeps products whose id contains the saved id and one of the known id parts,
                    // ordered by transaction time, and takes the latest one; an empty saved id
                    // matches every product.
                    InAppBillingPurchase purchase = purchases?
                        .Where(item => item.ProductId.Contains(savedProductId))
                        .OrderBy(item => item.TransactionDateUtc)
                        .Where(item => item.ProductId.Contains("com.ydl") ||
                                       item.ProductId.Contains(ConstantHelper.MonthlySubscriptionId) ||
                                       item.ProductId.Contains(ConstantHelper.YearlySubscriptionId))
                        .LastOrDefault();

                    if (purchase != null)
                    {
                        LogHelper.Info("Purchase for restoring was found. Username: " +
                                       $"{Settings.PurchasingUsername}, productId: {purchase.ProductId}, transactionId: {purchase.Id}");
                        bool isPurchased = purchase.State == PurchaseState.Purchased ||
                                           purchase.State == PurchaseState.Restored ||
                                           purchase.State == PurchaseState.PaymentPending;
                        // Monthly products are rejected when a month or more has passed since the
                        // transaction, whatever their state; yearly products are rejected only
                        // after a year and when the state is not Purchased, Restored or
                        // PaymentPending. For example, a monthly purchase made 32 days ago is
                        // rejected.
                        if (((purchase.ProductId.Contains(ConstantHelper.MonthlySubscriptionId) ||
                              purchase.ProductId.Contains("com.ydl.monthly")) &&
                             purchase.TransactionDateUtc.AddMonths(1) <= DateTime.UtcNow) ||
                            ((purchase.ProductId == ConstantHelper.YearlySubscriptionId ||
                              purchase.ProductId.Contains("com.ydl.yearly")) &&
                             purchase.TransactionDateUtc.AddYears(1) <= DateTime.UtcNow && !isPurchased))
                        {
                            LogHelper.Error(null, @"During restoring occurred error. Purchase has wrong state or subscription is" +
                                                  $" out of date. Username: {Settings.PurchasingUsername}, purchaseState: {purchase.State}, transactionDateUtc: "+
                                                  $"{purchase.TransactionDateUtc}, productId: {purchase.ProductId}, transactionId: {purchase.Id}");
                            // Clearing both settings stops the check from running again for this
                            // purchase.
                            Settings.PurchasingUsername = string.Empty;
                            Settings.PurchasingProductId = string.Empty;
                        }
                        else
                        {
                            // When the store record has no token, the token stored locally for the
                            // same purchase id is used instead.
                            if (string.IsNullOrEmpty(purchase.PurchaseToken))
                            {
                                LogHelper.Info("Getting PurchaseToken from localDb. Username: " +
                                               $"{Settings.PurchasingUsername}, " +
                                               $"purchaseState: {purchase.State}, transactionDateUtc: {purchase.TransactionDateUtc}, " +
                                               $"productId: {purchase.ProductId}, transactionId: {purchase.Id}");
                                UserPurchaseDbModel existingPurchase = null;


                                LogHelper.Info("Getting purchase by id from localDb. Username: " +
                                               $"{Settings.PurchasingUsername}, " +
                                               $"purchaseState: {purchase.State}, transactionDateUtc: {purchase.TransactionDateUtc}, " +
                                               $"productId: {purchase.ProductId}, transactionId: {purchase.Id}");
                                existingPurchase = _purchaseRepository.GetPurchaseById(purchase.Id);
                                if (existingPurchase == null || string.IsNullOrEmpty(existingPurchase.PurchaseToken))
                                {
                                    LogHelper.Error(null, "Specified purchase was not found in localDb or it had" +
                                                          $" empty PurchaseToken. Username: {Settings.PurchasingUsername}, purchaseState:"+
                                                          $" {purchase.State}, transactionDateUtc: {purchase.TransactionDateUtc}, productId: "+
                                                          $"{purchase.ProductId}, transactionId: {purchase.Id}");
                                    Settings.PurchasingUsername = string.Empty;
                                    Settings.PurchasingProductId = string.Empty;
                                    // The early return still runs the finally block, so the
                                    // billing connection is closed.
                                    return;
                                }

                                LogHelper.Info("PurchaseToken was successfully found in localDb. Username: " +
                                               $"{Settings.PurchasingUsername}, " +
                                               $"purchaseState: {purchase.State}, transactionDateUtc: {purchase.TransactionDateUtc}, productId: " +
                                               $"{purchase.ProductId}, transactionId: {purchase.Id}");
                                purchase.PurchaseToken = existingPurchase.PurchaseToken;

                            }

                            // Saved before posting, so the token is kept even if the backend call
                            // fails.
                            Settings.SubscriptionToken = purchase.PurchaseToken;
                            var subscriptionInfo = new SubscriptionInfoApiModel()
                            {
                                StoreSubscriptionPayType = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? ConstantHelper.Google : ConstantHelper.Apple,
                                StoreSubscriptionId = purchase.ProductId,
                                StoreSubscriptionToken = purchase.PurchaseToken
                            };

                            if (await PostSubscriptionInfo(subscriptionInfo))
                            {
                                LogHelper.Info("Subscription WAS SUCCESSFULLY saved on remoteDb. PostSubscriptionInfo" +
                                               $" returned: true. Username: {Settings.PurchasingUsername}, " +
                                               $"purchaseState: {purchase.State}, transactionDateUtc: {purchase.TransactionDateUtc}, productId: " +
                                               $"{purchase.ProductId}, transactionId: {purchase.Id}");
                                // Pending settings are cleared only on success; after a failure
                                // they remain, so a later call tries again.
                                Settings.PurchasingUsername = string.Empty;
                                Settings.PurchasingProductId = string.Empty;
                            }
                            else
                            {
                                LogHelper.Error(null, "Subscription WAS NOT saved on remoteDb. PostSubscriptionInfo" +
                                                      $" returned: false. Username: {Settings.PurchasingUsername}, " +
                                                      $"purchaseState: {purchase.State}, transactionDateUtc: {purchase.TransactionDateUtc}, productId: " +
                                                      $"{purchase.ProductId}, transactionId: {purchase.Id}");
                            }

                            LogHelper.Info("Updating access state using UpdateAccessState. Username: " +
                                           $"{Settings.Username}");
                            // Runs whether the post succeeded or not, so access state reflects the
                            // backend's current answer.
                            await accessManager.UpdateAccessState();
                        }
                    }
                    else
                    {
                        LogHelper.Error(null, @"During filtering of user's purchases there was not found needed purchase. Username: " +
                                              $"{Settings.PurchasingUsername}");
                        Settings.PurchasingUsername = string.Empty;
                        Settings.PurchasingProductId = string.Empty;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and not rethrown, and the pending settings are left as
                    // they were.
                    LogHelper.Error(e);
                }
                finally
                {
                    // Runs on every path inside the check, including the early return and caught
                    // exceptions, so the billing connection is always closed.
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }
        }
    }
}
