/*
 * Drives a paged list of classes shared by the all-classes and favorites screens, with IsFavorites
 * choosing which set DataManager queries and where sort and filter choices are saved. LoadData
 * fetches the sort options once, then requests page 0 with the current filter and sort type,
 * replacing YogaClasses and the paging fields. The move commands and LoadMoreClasses then step
 * through pages using _currentPage and _totalPages: the move commands replace the list, and
 * LoadMoreClasses appends to it. OnNavigatedTo runs its setup once per visit, guarded by
 * _navigated, which OnNavigatedFrom resets; it takes the filter and search mode from navigation
 * parameters or saved state before loading. Selecting a class opens its details page when the
 * device is online or the class is downloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Views;
using CyleRia.Models.Enums;

namespace CyleRia.ViewModels
{
    /// <summary>
    /// Base class for AllClasses and Favorite page view model.
    /// </summary>
    public class AllClassesPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Protected so derived view models can query and save through the same manager.
        /// </summary>
        protected readonly IDataManager DataManager;
        private readonly IDownloadManager _downloadManager;

        /// <summary>
        /// Stays -1 until the first LoadData assigns the count returned with page 0.
        /// </summary>
        private int _totalClasses = -1;
        private List<SortOptionModel> _sortOptionList;
        private ObservableRangeCollection<ClassModel> _yogaClasses;
        private bool _isLoadingClasses;
        private SortOptionModel _selectedSortItem;
        private FilterModel _filter;

        /// <summary>
        /// Page index is zero-based; for example, with _totalPages 3 the valid pages are 0, 1 and
        /// 2.
        /// </summary>
        private int _currentPage;
        private int _numberPerPage;
        private int _totalPages;

        /// <summary>
        /// Set on the first OnNavigatedTo and cleared in OnNavigatedFrom, so setup runs once per
        /// visit to the page.
        /// </summary>
        private bool _navigated;

        /// <summary>
        /// Never assigned in this class; when true, it switches queries and saved sort and filter
        /// state to the favorites set.
        /// </summary>
        protected bool IsFavorites;
        /// <summary>
        /// Blocks a second ItemSelected from running while one is still navigating.
        /// </summary>
        private bool _processing;

        /// <summary>
        /// Raised only at the end of LoadData, not after page moves or after LoadMoreClasses
        /// appends.
        /// </summary>
        public EventHandler OnUpdateListView;

        /// <summary>
        /// Gets or sets list of classess.
        /// </summary>
        public ObservableRangeCollection<ClassModel> YogaClasses
        {
            get { return _yogaClasses; }
            set
            {
                // The commands update _currentPage and _totalPages before assigning a new list, so
                // re-raising both availability flags here publishes the new paging state.
                SetProperty(ref _yogaClasses, value);
                RaisePropertyChanged(nameof(IsGoNextAvaliable));
                RaisePropertyChanged(nameof(IsGoPrevAvaliable));
            }
        }

        public bool IsLoadingClasses
        {
            get => _isLoadingClasses;
            set => SetProperty(ref _isLoadingClasses, value);
        }

        public virtual ClassModel SelectedClassItem
        {
            // The getter always returns null and the setter starts ItemSelected without awaiting
            // it, so this property acts as a trigger rather than stored state.
            get => null;
            set => ItemSelected(value);
        }

        public List<SortOptionModel> SortOptionList
        {
            get => _sortOptionList;
            set => SetProperty(ref _sortOptionList, value);
        }

        public SortOptionModel SelectedSortItem
        {
            get => _selectedSortItem;
            set
            {
                // Picking the already-active option just closes the open sort popup.
                if (value == _selectedSortItem && PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();
                }
                else if (value != null && value != _selectedSortItem)
                {
                    // When offline, the popup closes and the current sort is kept.
                    if (!IsInternetConnectivity)
                    {
                        PopupNavigation.Instance.PopAsync();
                        return;
                    }
                    _selectedSortItem = value;
                    // Clears IsActive on the same option objects and then marks the chosen one;
                    // the field is assigned directly, so no change is raised for SortOptionList.
                    _sortOptionList = SortOptionList.Select(o =>
                    {
                        o.IsActive = false;
                        return o;
                    }).ToList();
                    value.IsActive = true;
                    PopupNavigation.Instance.PopAsync();
                    // LoadData is not awaited, so the sort choice is saved while the reload is
                    // still running.
                    LoadData();
                    if (IsFavorites)
                    {
                        DataManager.SaveFavoritesSelectedSortOption(_selectedSortItem);
                    }
                    else
                    {
                        DataManager.SaveAllClassesSelectedSortOption(_selectedSortItem);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets filter model.
        /// </summary>
        public FilterModel FilterData
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        /// <summary>
        /// Gets or sets number of total classess.
        /// </summary>
        public int TotalClasses
        {
            get => _totalClasses;
            set => SetProperty(ref _totalClasses, value);
        }

        public bool IsGoPrevAvaliable => _currentPage > 0;

        /// <summary>
        /// With _totalPages 0 or 1, this is false on page 0, as is IsGoPrevAvaliable.
        /// </summary>
        public bool IsGoNextAvaliable => _currentPage < _totalPages - 1;

        /// <summary>
        /// Move to start command.
        /// </summary>
        public ICommand MoveToStartCommand => new SingleExecutionCommand(async () =>
        {
            // Each move command ignores taps while a load is in flight.
            if (IsLoadingClasses)
            {
                return;
            }

            _currentPage = 0;
            UserDialogs.Instance.ShowLoading();
            IsLoadingClasses = true;

            // The fifth tuple element, the total count, is discarded, so TotalClasses changes only
            // in LoadData.
            var (result, pageIndex, pageSize, totalPages, _) = await DataManager.GetClasses(_filter, _selectedSortItem?.SortType, IsFavorites, _currentPage);

            // The paging fields take the values returned with the page, not the index that was
            // requested.
            _currentPage = pageIndex;
            _numberPerPage = pageSize;
            _totalPages = totalPages;
            YogaClasses = new ObservableRangeCollection<ClassModel>(result);
            IsLoadingClasses = false;
            UserDialogs.Instance.HideLoading();
        });

        /// <summary>
        /// Move to prev command.
        /// </summary>
        public ICommand MoveToPrevCommand => new SingleExecutionCommand(async () =>
        {
            if (IsLoadingClasses)
            {
                return;
            }

            // Already on the first page, so there is nothing to load.
            if (_currentPage <= 0)
            {
                return;
            }

            UserDialogs.Instance.ShowLoading();
            IsLoadingClasses = true;

            var (result, pageIndex, pageSize, totalPages, _) = await DataManager.GetClasses(_filter, _selectedSortItem?.SortType, IsFavorites, _currentPage - 1);

            _currentPage = pageIndex;
            _numberPerPage = pageSize;
            _totalPages = totalPages;
            YogaClasses = new ObservableRangeCollection<ClassModel>(result);
            IsLoadingClasses = false;
            UserDialogs.Instance.HideLoading();
        });

        /// <summary>
        /// Move to next command.
        /// </summary>
        public ICommand MoveToNextCommand => new SingleExecutionCommand(async () =>
        {
            if (IsLoadingClasses)
            {
                return;
            }

            // For example, with _totalPages 5, page index 4 is the last page and the command stops
            // here.
            if (_currentPage >= _totalPages - 1)
            {
                return;
            }

            UserDialogs.Instance.ShowLoading();
            IsLoadingClasses = true;

            var (result, pageIndex, pageSize, totalPages, _) = await DataManager.GetClasses(_filter, _selectedSortItem?.SortType, IsFavorites, _currentPage + 1);

            _currentPage = pageIndex;
            _numberPerPage = pageSize;
            _totalPages = totalPages;
            YogaClasses = new ObservableRangeCollection<ClassModel>(result);
            IsLoadingClasses = false;
            UserDialogs.Instance.HideLoading();
        });

        /// <summary>
        /// Move to end command.
        /// </summary>
        public ICommand MoveToEndCommand => new SingleExecutionCommand(async () =>
        {
            if (IsLoadingClasses)
            {
                return;
            }

            UserDialogs.Instance.ShowLoading();
            IsLoadingClasses = true;
            // Requests the last index known from the previous response, for example 4 when there
            // are 5 pages.
            var (result, pageIndex, pageSize, totalPages, _) = await DataManager.GetClasses(_filter, _selectedSortItem?.SortType, IsFavorites, _totalPages - 1);

            _currentPage = pageIndex;
            _numberPerPage = pageSize;
            _totalPages = totalPages;
            YogaClasses = new ObservableRangeCollection<ClassModel>(result);
            IsLoadingClasses = false;
            UserDialogs.Instance.HideLoading();
        });

        /// <summary>
        /// Gets the navigate to filter command.
        /// </summary>
        public SingleExecutionCommand NavigateToFilterCommand => new SingleExecutionCommand(async () =>
        {
            // The filter hint flag is switched off the first time the filter page is opened.
            if (Settings.ShouldShowFilterHint)
            {
                Settings.ShouldShowFilterHint = false;
            }

            if (IsInternetConnectivity)
            {
                NavigationParameters naviagationParams = new NavigationParameters();
                // The filter target is chosen from the runtime type, so the favorites subclass
                // opens the filter for favorites.
                if (this is FavoritesPageViewModel)
                {
                    naviagationParams.Add(ConstantHelper.FilterTargetTypeParameter, FilterTargetTypeEnum.Favorites);
                }
                else
                {
                    naviagationParams.Add(ConstantHelper.FilterTargetTypeParameter, FilterTargetTypeEnum.AllClasses);
                }
                
                // Passes the current search mode so the filter page knows whether a keyword or
                // filter search is active.
                naviagationParams.Add(ConstantHelper.SearchModeParameter, _searchMode);
                await NavigationService.NavigateAsync<FilterPageViewModel>(naviagationParams);
            }
        });

        public SingleExecutionCommand NavigateToKeywordSearchCommand => new SingleExecutionCommand(async () =>
        {
            if (IsInternetConnectivity)
            {
                NavigationParameters naviagationParams = new NavigationParameters();
                naviagationParams.Add(ConstantHelper.SearchModeParameter, _searchMode);
                // Passes the current keyword text along with the mode.
                naviagationParams.Add(ConstantHelper.KeywordSearchParameter, _searchText);
                await NavigationService.NavigateAsync<KeywordSearchPageViewModel>(naviagationParams);
            }
        });

        /// <summary>
        /// Gets the item selected.
        /// </summary>
        public ICommand ItemSelectedCommand => new SingleExecutionCommand<ClassModel>(item =>
        {
            // Goes through the SelectedClassItem setter, so command taps and bound selection share
            // the ItemSelected path.
            SelectedClassItem = item;
        });

        public SingleExecutionCommand LoadMoreClassesCommand => new SingleExecutionCommand(async () =>
        {
            if (IsInternetConnectivity)
            {
                await LoadMoreClasses();
            }
        });

        public ICommand ApplyFilterCommand => new SingleExecutionCommand<Tuple<FilterOptionItemModel, FilterType>>(async (tuple) =>
        {
            // Item1 is a single option to drop and Item2 is its filter type; with a null tuple,
            // the command only saves the state and reloads.
            if (tuple != null)
            {
                tuple.Item1.IsSelected = false;
            }
            // The state is saved after the option is deselected but before it is removed from its
            // group.
            if (IsFavorites)
            {
                DataManager.SaveFavoritesFilterState(_filter);
            }
            else
            {
                DataManager.SaveAllClassesFilterState(_filter);
            }

            if (tuple != null)
            {
                if (tuple.Item2 == FilterType.Focus)
                {
                    // A focus option is removed from every focus group; other types are removed
                    // only from the first category whose Type matches, if one exists.
                    foreach (var group in _filter.FilterFocuseGroups)
                    {
                        group.FilterOptions.Remove(tuple.Item1);
                    }
                }
                else
                {
                    _filter.FilterCategories.FirstOrDefault(c => c.Type == tuple.Item2)?.FilterOptions.Remove(tuple.Item1);
                }
            }

            await LoadData();
        });

        public AllClassesPageViewModel(INavigationService navigationService,
            IDataManager dataManager,
            IDownloadManager downloadManager) : base(navigationService)
        {
            DataManager = dataManager;
            _downloadManager = downloadManager;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (_navigated)
            {
                return;
            }

            _navigated = true;

            // Branch order matters: an explicit filter wins, then a favorites refresh, then a
            // keyword search, and otherwise saved or existing state is used.
            if (parameters.ContainsKey(ConstantHelper.FilterParameter))
            {
                FilterData = parameters[ConstantHelper.FilterParameter] as FilterModel;
                _searchMode = SearchMode.FilterMode;
                await LoadData();
            }
            else if (IsFavorites && parameters.ContainsKey(ConstantHelper.UpdateFavoriteParameter))
            {
                _searchMode = SearchMode.FilterMode;
                await LoadData();
            }
            else if(parameters.ContainsKey(ConstantHelper.KeywordSearchParameter))
            {
                // A null or empty keyword falls back to filter mode, but the filter is still
                // rebuilt for keyword search.
                _searchText = parameters[ConstantHelper.KeywordSearchParameter] as string;
                if (!string.IsNullOrEmpty(_searchText))
                {
                    _searchMode = SearchMode.KeywordsMode;
                }
                else
                {
                    _searchMode = SearchMode.FilterMode;
                }
                GenerateFilterModelForKeywordSearch(_searchText);
                await LoadData();
                // After the load, the stored filter is cleared and the keyword filter is saved as
                // the all-classes state, whatever the value of IsFavorites.
                DataManager.ClearClassesFilter();
                DataManager.SaveAllClassesFilterState(FilterData);
            }
            else
            {
                // Saved filters are read only when none is set yet; a stored keyword restores
                // keyword mode and its text.
                if (FilterData == null)
                {
                    FilterData = DataManager.GetSelectedFilters(IsFavorites ? FilterTargetTypeEnum.Favorites : FilterTargetTypeEnum.AllClasses);
                    if (string.IsNullOrEmpty(FilterData.KeywordSearch))
                    {
                        _searchMode = SearchMode.FilterMode;
                    }
                    else
                    {
                        _searchMode = SearchMode.KeywordsMode;
                        _searchText = FilterData.KeywordSearch;
                    }
                }

                // Reloads only when no list exists, so returning to the page keeps the pages
                // already shown.
                if (YogaClasses == null)
                {
                    await LoadData();
                }
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            _navigated = false;
        }

        private SearchMode _searchMode;
        private string _searchText;

        /// <summary>
        /// Resolves a tapped class into navigation, using _processing to ignore overlapping calls.
        /// </summary>
        private async Task ItemSelected(ClassModel value)
        {
            if (_processing)
            {
                return;
            }

            _processing = true;

            // When offline, only a class whose download state is Downloaded can be opened.
            if (value != null && (IsInternetConnectivity ||
                                  _downloadManager.GetDownloadClassState(value) == DownloadStateEnum.Downloaded))
            {
                var navigationParams = new NavigationParameters
                {
                    {ConstantHelper.ClassParameter, value}
                };
                // SelectedClassItem change is raised in both branches, so bindings read null
                // again.
                RaisePropertyChanged(nameof(SelectedClassItem));
                await NavigationService.NavigateAsync<ClassDetailsPageViewModel>(navigationParams);
            }
            else
            {
                RaisePropertyChanged(nameof(SelectedClassItem));
            }
            _processing = false;
        }

        protected async Task LoadData()
        {
            UserDialogs.Instance.ShowLoading();
            // Sort options are fetched only on the first load, and the option marked IsActive
            // becomes the selection.
            if (SortOptionList == null)
            {
                var options = await DataManager.GetSortingOptions(IsFavorites ? FilterTargetTypeEnum.Favorites : FilterTargetTypeEnum.AllClasses);
                SortOptionList = options;
                _selectedSortItem = SortOptionList.FirstOrDefault(o => o.IsActive);
            }

            // Always restarts at page 0, so any filter or sort change resets paging.
            var result = await DataManager.GetClasses(_filter, _selectedSortItem?.SortType, IsFavorites, 0);
            _currentPage = result.pageIndex;
            _numberPerPage = result.pageSize;
            _totalPages = result.totalPages;
            YogaClasses = new ObservableRangeCollection<ClassModel>(result.yogaClasses);
            TotalClasses = result.count;
            // Subscribers are notified only after the list, the paging fields and TotalClasses are
            // all updated.
            OnUpdateListView?.Invoke(this, EventArgs.Empty);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Turns the current filter into a keyword-only filter: it clears options, enables all
        /// three media types, and drops categories and focus groups.
        /// </summary>
        private void GenerateFilterModelForKeywordSearch(string keywords)
        {
            var temp = FilterData;
            // Setting null and then the same instance back makes SetProperty see two changes, so
            // FilterData change is raised even though the object is reused.
            FilterData = null;

            temp.ClearAllOptions();

            temp.IncludeAudio = true;
            temp.IncludeAudioWithSlides = true;
            temp.IncludeVideo = true;
            temp.KeywordSearch = keywords;
            temp.FilterCategories = null;
            temp.FilterFocuseGroups = null;
            temp.KeywordSearch = keywords;

            FilterData = temp;
        }

        /// <summary>
        /// Appends the next page to the existing list without the loading dialog; it stops if a
        /// load is running or the last page is already shown.
        /// </summary>
        private async Task LoadMoreClasses()
        {
            if (IsLoadingClasses)
            {
                return;
            }

            if (_currentPage >= _totalPages - 1)
            {
                return;
            }


            IsLoadingClasses = true;
            var (result, pageIndex, pageSize, totalPages, _) = await DataManager.GetClasses(_filter, _selectedSortItem?.SortType, IsFavorites, _currentPage + 1);
            
            _currentPage = pageIndex;
            _numberPerPage = pageSize;
            _totalPages = totalPages;

            // The append is queued to the main thread because YogaClasses is bound to the UI;
            // IsLoadingClasses is cleared right after queuing, possibly before the items are
            // added.
            Device.BeginInvokeOnMainThread(() =>
            {
                YogaClasses.AddRange(result, NotifyCollectionChangedAction.Add);
            });
            IsLoadingClasses = false;
        }
    }
}
