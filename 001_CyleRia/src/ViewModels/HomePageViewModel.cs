/*
 * Runs the home dashboard: it derives trial and sign-up banners from AccessManager.AccessState,
 * loads class and program groups through _dataManager, and exposes commands that open detail
 * pages, the all-classes list, the programs page, social links and a goal picker. Data is shaped
 * per device idiom: phones get rows of two items in ItemsGroupTuple, switched between classes and
 * programs by tab, while tablets get flat groups in ClassesGroup and ProgramsGroup. Routes into
 * the all-classes list first clear and then save a classes filter in the data manager before
 * navigating, so that page starts from the saved filter state. Several commands return early
 * without internet connectivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Views;
using CyleRia.Views.TabletViews.HomeViews;

namespace CyleRia.ViewModels
{
    public class HomePageViewModel : ViewModelBase
    {
        private readonly IDataManager _dataManager;
        private readonly IExtendedAppService _extendedAppService;
        /// <summary>
        /// Resolved from the application container in the constructor rather than passed in like
        /// the other services.
        /// </summary>
        private readonly ITrackerService _trackerService;
        /// <summary>
        /// Set once in the constructor from Settings.IsNewToYoga.
        /// </summary>
        private UserStateEnum _userState;
        private bool _isSelectedClasses;
        /// <summary>
        /// Phone list source, assigned only by Initialize on phones and by UpdateTabs from the
        /// classes or programs cache.
        /// </summary>
        private ObservableRangeCollection<BaseItemsTupleGroup> _itemsGroupTuple;
        /// <summary>
        /// Phone cache of class rows; LoadData recreates it on each call, so on tablets it ends up
        /// empty but not null.
        /// </summary>
        private ObservableRangeCollection<BaseItemsTupleGroup> _classesGroupTuple;
        /// <summary>
        /// Phone cache of program rows; it stays null until LoadData receives program data on a
        /// phone, which UpdateTabs checks before using it.
        /// </summary>
        private ObservableRangeCollection<BaseItemsTupleGroup> _programsGroupTuple;
        /// <summary>
        /// Tablet groups; LoadData assigns ClassesGroup on both idioms whenever class data arrives,
        /// leaving it empty on phones.
        /// </summary>
        private ObservableRangeCollection<BaseItemsGroup> _classesGroup;
        private ObservableRangeCollection<BaseItemsGroup> _programsGroup;

        /// <summary>
        /// Uses AccessManager.DaysRemaining as is, e.g. 5 gives "You have 5 days remaining on your
        /// trial."
        /// </summary>
        public string TrialExpiringText => $"You have {AccessManager.DaysRemaining} days remaining on your trial.";
        /// <summary>
        /// The expired and running-trial flags check disjoint pairs of access states, so at most
        /// one is true; any state outside these four shows neither.
        /// </summary>
        public bool ShowTrialExpired =>
            AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrialExpired ||
            AccessManager.AccessState == AccessStateEnum.UserRegisteredTrialExpired;

        public bool ShowTrialTimeLeft =>
            AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrial ||
            AccessManager.AccessState == AccessStateEnum.UserRegisteredTrial;

        /// <summary>
        /// Register is offered for device-only trials and Join Now for user-registered trials,
        /// whether running or expired.
        /// </summary>
        public bool ShowRegisterAction =>
            AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrial ||
            AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrialExpired;

        public bool ShowJoinNowAction =>
            AccessManager.AccessState == AccessStateEnum.UserRegisteredTrial ||
            AccessManager.AccessState == AccessStateEnum.UserRegisteredTrialExpired;

        public ICommand SelectItemCommand { get; private set; }
        /// <summary>
        /// Expression-bodied, so each read of this property builds a new SingleExecutionCommand;
        /// the same holds for every command below declared with =&gt;.
        /// </summary>
        public ICommand YogaForBeginnersCommand =>
            new SingleExecutionCommand(async () =>
            {
                await NavigationService.NavigateAsync<YogaForBeginnersPageViewModel>();
            });

        public ICommand JoinNowCommand =>
            new SingleExecutionCommand(async () =>
            {
                await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, JoinPageViewModel>();
            });

        public ICommand RegisterCommand =>
            new SingleExecutionCommand(async () =>
            {
                // Passes the menu view model type as the navigated-from value and the account view
                // model type as the after-login target.
                var parameters = new NavigationParameters();
                parameters.Add(ConstantHelper.NavigatedFromParameter, typeof(MenuPageViewModel));
                parameters.Add(ConstantHelper.NavigateToAfterLogin, typeof(AccountPageViewModel));
                await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, RegisterPageViewModel>(parameters);
            });

        public ICommand WhatsYourGoalCommand =>
            new SingleExecutionCommand(async () =>
            {
                // Tablets push the goal popup given this view model; phones navigate to
                // GoalPageViewModel with GoalPageParameter, so its Initialize skips LoadData; any
                // other idiom does nothing.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    await PopupNavigation.Instance.PushAsync(new WhatYourGoalPopup(this));
                }
                else if (Device.Idiom == TargetIdiom.Phone)
                {
                    var parameters = new NavigationParameters();
                    parameters.Add(ConstantHelper.GoalPageParameter, true);
                    await NavigationService.NavigateAsync<GoalPageViewModel>(parameters);
                }
            });

        public ICommand InstagramCommand =>
            new SingleExecutionCommand(() =>
            {
                // Passes the app-scheme URI first and the https URL second to OpenUrl.
                _extendedAppService.OpenUrl("instagram://user?username=fenvanex", "https://www.instagram.com/fenvanex/");
            });

        public ICommand FacebookCommand =>
            new SingleExecutionCommand(() =>
            {
                // The Facebook app URI format differs between iOS and Android; on any other
                // platform the command does nothing.
                if (Device.RuntimePlatform == Device.iOS)
                    _extendedAppService.OpenUrl("fb://page/?id=10000000001", "https://www.facebook.com/FenvaNex/");
                else if (Device.RuntimePlatform == Device.Android)
                    _extendedAppService.OpenUrl("fb://page/10000000001", "https://www.facebook.com/FenvaNex/");
            });
        public ICommand YoutubeCommand =>
            new SingleExecutionCommand(() =>
            {
                _extendedAppService.OpenUrl("vnd.youtube://www.youtube.com/channel/UC_EXAMPLE_CHANNEL_ID", "https://www.youtube.com/user/FenvaNex");
            });

        /// <summary>
        /// Expects "min-max" text: "10-20" sets MinLength 10 and MaxLength 20, while "30-" sets
        /// only MinLength because the empty part fails TryParse and leaves that bound unset. The
        /// text must contain a dash, since strs[1] is read unconditionally.
        /// </summary>
        public ICommand SelectTimeFilterCommand =>
            new SingleExecutionCommand<string> (async (string str) =>
            {
                if (!IsInternetConnectivity)
                    return;

                var strs = str.Split('-').ToList();
                var hasMin = int.TryParse(strs[0], out var minLength);
                var hasMax = int.TryParse(strs[1], out var maxLength);

                var filter = new FilterModel();
                if (hasMin)
                {
                    filter.MinLength = minLength;
                }

                if (hasMax)
                {
                    filter.MaxLength = maxLength;
                }

                // The clear runs first so it cannot wipe the length filter that is saved right
                // after it.
                _dataManager.ClearClassesFilter();
                _dataManager.SaveAllClassesFilterState(filter);
                await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, AllClassesPageViewModel>();
            });

        public ICommand SelectGoalCommand =>
            new SingleExecutionCommand<GoalItemModel>(async (GoalItemModel goalItem) =>
            {
                if (goalItem == null || !IsInternetConnectivity)
                    return;

                // On tablets the goal popup is closed on the main thread without awaiting it, so
                // the navigation below starts right away.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PopAsync();
                    });
                }

                // Beginner goals open the beginner page; others pass the goal's category id and
                // name, which take the category path in NavigateToAllClassesWithCategoryId only
                // when the id is 0 or more and the name is non-empty.
                if (goalItem.IsBeginnerItem)
                {
                    await NavigationService.NavigateAsync<YogaForBeginnersPageViewModel>();
                }
                else
                {
                    await NavigateToAllClassesWithCategoryId(categoryId: goalItem.CategoryId, categoryTitle: goalItem.CategoryName);
                }
            });

        public UserStateEnum UserState
        {
            get => _userState;
            set => SetProperty(ref _userState, value);
        }
        public bool IsSelectedClasses
        {
            get => _isSelectedClasses;
            set => SetProperty(ref _isSelectedClasses, value);
        }
        public ObservableRangeCollection<BaseItemsTupleGroup> ItemsGroupTuple
        {
            get => _itemsGroupTuple;
            set => SetProperty(ref _itemsGroupTuple, value);
        }

        public ICommand SelectTabCommand { get; private set; }
        public List<GoalItemModel> GoalItems { get; set; } = GoalItemsHelper.Items;
        /// <summary>
        /// The item type picks the route; for class rows the placeholder that
        /// ConvertToTupleCollection appends carries the group's MediaFilterCategory, so passing it
        /// here filters all classes by that group's media flags.
        /// </summary>
        public ICommand ViewAllItemsCommandPhone =>
            new SingleExecutionCommand<BaseContentModel>(async (BaseContentModel item) =>
            {
                if (!IsInternetConnectivity)
                    return;

                if (item is ClassModel)
                {
                    await NavigateToAllClassesWithCategoryId(mediaFilter: item.MediaFilterCategory);
                }
                else if (item is ProgramModel)
                {
                    await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, ProgramsPageViewModel>();
                }
            });

        public ObservableRangeCollection<BaseItemsGroup> ClassesGroup
        {
            get => _classesGroup;
            set => SetProperty(ref _classesGroup, value);
        }

        public ObservableRangeCollection<BaseItemsGroup> ProgramsGroup
        {
            get => _programsGroup;
            set => SetProperty(ref _programsGroup, value);
        }

        /// <summary>
        /// The group's Type picks the route; class groups pass their own MediaFilterCategory, while
        /// program groups open the programs page regardless of filter.
        /// </summary>
        public ICommand ViewAllItemsCommandTablet =>
            new SingleExecutionCommand<BaseItemsGroup>(async (BaseItemsGroup item) =>
            {
                if (!IsInternetConnectivity)
                    return;

                if (item.Type == BaseItemType.Class)
                {
                    await NavigateToAllClassesWithCategoryId(mediaFilter: item.MediaFilterCategory);
                }
                else if (item.Type == BaseItemType.Program)
                {
                    await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, ProgramsPageViewModel>();
                }
            });

        /// <summary>
        /// ITrackerService is resolved by casting Application.Current to App, so the running
        /// application must be an App instance with a container.
        /// </summary>
        public HomePageViewModel(INavigationService navigationService, IDataManager dataManager, IExtendedAppService extendedAppService)
            : base(navigationService)
        {
            _dataManager = dataManager;
            _trackerService = (Xamarin.Forms.Application.Current as App).Container.Resolve<ITrackerService>();
            _extendedAppService = extendedAppService;

            // The tab and item commands are created once here, unlike the expression-bodied
            // commands above.
            SelectTabCommand = new SingleExecutionCommand<object>(async item =>
            {
                await UpdateTabs(item);
            });

            SelectItemCommand = new SingleExecutionCommand<BaseContentModel>(async item =>
            {
                await NavigateToItem(item);
            });

            // The classes tab starts selected; a null IsNewToYoga setting counts as false and
            // gives the Member state.
            IsSelectedClasses = true;
            UserState = (Settings.IsNewToYoga ?? false) ? UserStateEnum.Beginer : UserStateEnum.Member;
        }

        /// <summary>
        /// async void, so Prism does not wait for LoadData; the dashboard event is tracked before
        /// the goal-page check, so GoalPageViewModel, which inherits this method, records it too.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            _trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_VIEW_DASHBOARD);

            if (parameters.ContainsKey(ConstantHelper.GoalPageParameter))
                return;

            await LoadData();

            // Phones start on the classes tab; tablets bind ClassesGroup and ProgramsGroup, which
            // LoadData sets itself.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                ItemsGroupTuple = new ObservableRangeCollection<BaseItemsTupleGroup>(_classesGroupTuple);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The navigated-from value is read as a string and compared with view model type
            // names; any non-string value becomes null and matches none. Arrivals from startup,
            // login or register pass four allowed access states and the join-now popup key to
            // ValidateAccess.
            if (parameters.ContainsKey(ConstantHelper.NavigatedFromParameter))
            {
                var NavigatedFrom = parameters[ConstantHelper.NavigatedFromParameter] as string;
                if (NavigatedFrom == typeof(StartupPageViewModel).Name ||
                    NavigatedFrom == typeof(LoginPageViewModel).Name ||
                    NavigatedFrom == typeof(RegisterPageViewModel).Name)
                {
                    await ValidateAccess(new List<AccessStateEnum> { AccessStateEnum.Subscription, AccessStateEnum.UserRegisteredTrial, AccessStateEnum.DeviceRegisteredTrial, AccessStateEnum.DeviceRegisteredTrialExpired }, ConstantHelper.JoinNowPopup);
                }
            }

            // Both checks run on every navigation to this page, not only after sign-in.
            FileExtension.CheckAndMoveFilesFromOldExtStoragePathToNew();
            ReviewRequest.CheckAndFireReviewRequest(NavigationService, false);
        }

        /// <summary>
        /// tabIndex must be a boxed int, since the cast unboxes it: 0 shows classes, 1 shows
        /// programs, and any other value changes nothing. Each cache is loaded on first need.
        /// </summary>
        private async Task UpdateTabs(object tabIndex)
        {
            switch ((int)tabIndex)
            {
                case 0:

                    IsSelectedClasses = true;

                    if (_classesGroupTuple == null)
                    {
                        await LoadData();
                    }
                    // The current collection is emptied before a new one replaces it.
                    ItemsGroupTuple.Clear();
                    ItemsGroupTuple = new ObservableRangeCollection<BaseItemsTupleGroup>(_classesGroupTuple);
                    break;
                case 1:
                    IsSelectedClasses = false;
                    if (_programsGroupTuple == null)
                    {
                        await LoadData();
                    }
                    ItemsGroupTuple.Clear();
                    // Program data may still be missing after LoadData, leaving the cache null;
                    // the tab then keeps the cleared, empty collection.
                    if (_programsGroupTuple != null)
                    {
                        ItemsGroupTuple = new ObservableRangeCollection<BaseItemsTupleGroup>(_programsGroupTuple);
                    }
                    break;
            }
        }

        /// <summary>
        /// The tapped item itself is handed to the detail page under the class or program parameter
        /// key; items of any other type are ignored.
        /// </summary>
        private async Task NavigateToItem(BaseContentModel item)
        {
            if (!IsInternetConnectivity)
                return;

            if (item is ClassModel)
            {
                var parameters = new NavigationParameters();
                parameters.Add(ConstantHelper.ClassParameter, item);
                await NavigationService.NavigateAsync<ClassDetailsPageViewModel>(parameters);
            }
            else if (item is ProgramModel)
            {
                var parameters = new NavigationParameters();
                parameters.Add(ConstantHelper.ProgramParameter, item);
                await NavigationService.NavigateAsync<ProgramDetailsPageViewModel>(parameters);
            }
        }

        /// <summary>
        /// Shows the loading dialog, awaits class and program data in one call, builds phone rows
        /// or tablet groups, then hides the dialog; both dialog calls are posted to the main
        /// thread.
        /// </summary>
        private async Task LoadData()
        {
            // The classes cache is recreated on every call, so reloading does not append duplicate
            // groups.
            _classesGroupTuple = new ObservableRangeCollection<BaseItemsTupleGroup>();
            var classesGroup = new ObservableRangeCollection<BaseItemsGroup>();
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.ShowLoading();
            });
            var (classesData, programsData) = await _dataManager.GetHomePageData();

            if (classesData != null)
            {
                foreach (var classData in classesData)
                {

                    // Phones keep the group's media filter in the placeholder tile, tablets keep
                    // it on the group itself.
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        _classesGroupTuple.Add(new BaseItemsTupleGroup(ConvertToTupleCollection(classData.Classes, classData.MediaFilter), classData.CategoryTitle));
                    }
                    else if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        classesGroup.Add(new BaseItemsGroup(new ObservableRangeCollection<BaseContentModel>(classData.Classes), classData.CategoryTitle, BaseItemType.Class, classData.MediaFilter));
                    }
                }

                ClassesGroup = classesGroup;
            }


            if (programsData != null)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    // The programs cache is replaced only when program data arrives; otherwise it
                    // keeps its previous value, null at first.
                    _programsGroupTuple = new ObservableRangeCollection<BaseItemsTupleGroup>();
                    foreach (var programData in programsData)
                    {
                        _programsGroupTuple.Add(new BaseItemsTupleGroup(ConvertToTupleCollection(programData.Programs), programData.CategoryName));
                    }
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    var programsGroup = new ObservableRangeCollection<BaseItemsGroup>();
                    foreach (var programData in programsData)
                    {
                        programsGroup.Add(new BaseItemsGroup(new ObservableRangeCollection<BaseContentModel>(programData.Programs), programData.CategoryName, BaseItemType.Program));
                    }

                    ProgramsGroup = programsGroup;
                }
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.HideLoading();
            });
        }

        /// <summary>
        /// Pairs items into two-column rows, and a non-null list always ends with a placeholder of
        /// type T with Id -1 carrying the media filter. E.g. A,B,C gives (A,B),(C,placeholder);
        /// A,B,C,D gives (A,B),(C,D),(placeholder,null). The new() constraint makes the placeholder
        /// the same concrete type, so checks such as item is ClassModel still route it.
        /// </summary>
        private ObservableRangeCollection<Tuple<BaseContentModel, BaseContentModel>> ConvertToTupleCollection<T>(List<T> list, MediaFilterModel mediaFilterCategory = null) where T : BaseContentModel, new()
        {
            var tupleCollection = new ObservableRangeCollection<Tuple<BaseContentModel, BaseContentModel>>();

            // A null list returns an empty collection with no placeholder.
            if (list == null)
                return tupleCollection;

            for (int i = 0; i < list.Count; i += 2)
            {
                tupleCollection.Add(new Tuple<BaseContentModel, BaseContentModel>(list[i], (i + 1) >= list.Count ? new T { Id = -1, MediaFilterCategory = mediaFilterCategory } : list[i + 1]));
            }

            // An empty list leaves no rows, so LastOrDefault gives null, which is not -1, and a
            // lone (placeholder, null) row is added.
            if (tupleCollection.LastOrDefault()?.Item2.Id != -1)
            {
                tupleCollection.Add(new Tuple<BaseContentModel, BaseContentModel>(new T { Id = -1, MediaFilterCategory = mediaFilterCategory }, null));
            }

            return tupleCollection;
        }

        /// <summary>
        /// Two paths: a category id of 0 or more with a non-empty title builds a filter from the
        /// lists GetFilters supplies; otherwise, including the defaults -1 and null, the media-only
        /// path below runs.
        /// </summary>
        private async Task NavigateToAllClassesWithCategoryId(int categoryId = -1, string categoryTitle = null, MediaFilterModel mediaFilter = null)
        {
            if (categoryId > -1 && !string.IsNullOrEmpty(categoryTitle))
            {
                // navigated keeps the callback from building the filter and navigating more than
                // once; calls whose filter lists are still null only show the loading dialog.
                var navigated = false;
                _dataManager.GetFilters(async (filter) =>
                {
                    if (!navigated && filter.FilterFocuseGroups != null && filter.FilterCategories != null)
                    {
                        navigated = true;
                        // Filter option ids are strings, so the category id is compared as text,
                        // e.g. 12 matches option "12".
                        var id = categoryId.ToString();
                        _dataManager.ClearClassesFilter();
                        FilterOptionItemModel option = null;
                        var newFilter = new FilterModel();

                        // Categories are searched first and focus groups only if no category
                        // matched; the saved filter holds just the matching group with that single
                        // option.
                        foreach (var categories in filter.FilterCategories)
                        {
                            option = categories.FilterOptions.FirstOrDefault(item => item.Id == id);
                            if (option != null)
                            {
                                newFilter.FilterCategories = new ObservableRangeCollection<FilterItemModel>()
                                {
                                    new FilterItemModel() {
                                        Type = categories.Type, FilterText = categories.FilterText,
                                        FilterOptions = new List<FilterOptionItemModel>() { option }
                                    }
                                };
                                break;
                            }
                        }

                        if (option == null)
                        {
                            foreach (var categories in filter.FilterFocuseGroups)
                            {
                                option = categories.FilterOptions.FirstOrDefault(item => item.Id == id);
                                if (option != null)
                                {
                                    newFilter.FilterFocuseGroups = new List<FilterCategoryModel>()
                                {
                                    new FilterCategoryModel()
                                    {
                                        Title = categories.Title,
                                        FilterOptions = new List<FilterOptionItemModel>() { option }
                                    }
                                };
                                    break;
                                }
                            }
                        }

                        if (option != null)
                        {
                            // The found option object is marked selected, and it is the same
                            // object already placed in newFilter.
                            option.IsSelected = true;
                        }
                        else
                        {
                            // An id found in neither list still gets a selected focus-group option
                            // built from the id and the given title.
                            newFilter.FilterFocuseGroups = new List<FilterCategoryModel>()
                            {
                                new FilterCategoryModel() { FilterOptions = new List<FilterOptionItemModel>(){
                                            new FilterOptionItemModel() {
                                                Id = id, Title = categoryTitle, IsSelected = true
                                            }
                                        }
                                }
                            };
                        }

                        // After saving, it hides the loading dialog that an earlier incomplete
                        // callback may have shown, then opens the all-classes page.
                        _dataManager.SaveAllClassesFilterState(newFilter);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                        });
                        await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, AllClassesPageViewModel>();
                    }
                    else if (!navigated)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.ShowLoading();
                        });
                    }
                }, FilterTargetTypeEnum.AllClasses);
            }
            else
            {
                // Without a category the filter is cleared; a media filter, if given, saves only
                // its audio-with-slides, audio and video flags, as passed from a tablet class
                // group or a phone placeholder.
                _dataManager.ClearClassesFilter();

                if (mediaFilter != null)
                {

                    var filter = new FilterModel()
                    {
                        IncludeAudioWithSlides = mediaFilter.FilterIncludeAudioWithSlides,
                        IncludeAudio = mediaFilter.FilterIncludeAudio,
                        IncludeVideo = mediaFilter.FilterIncludeVideo
                    };

                    _dataManager.SaveAllClassesFilterState(filter);
                }

                await NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, AllClassesPageViewModel>();
            }
        }
    }
}
