/*
 * Runs the filter screen for classes, favorites or downloads. Initialize loads a FilterModel
 * either from the download manager's saved state or through the data manager's callback. On the
 * first call, FilterDataCallback builds the bound Filter by adding Length, Focus and Media rows,
 * and takes a snapshot of the loaded selections in _originalFilter. Later callbacks go to
 * UpdateFilterOptions, which merges fresh options into the same Filter and keeps earlier
 * selections. Apply checks the media types, sends an analytics event and goes back. On back
 * navigation, OnNavigatedFrom uses CompareFilters against the snapshot to decide whether to save
 * the state and hand a trimmed filter to the previous page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Navigation;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Views;

namespace CyleRia.ViewModels
{
    public class FilterPageViewModel : ViewModelBase
    {
        private readonly IDataManager _dataManager;
        private readonly IDownloadManager _downloadManager;
        private readonly ITrackerService _trackerService;

        /// <summary>
        /// Live model bound to the page; option pages reached from here receive it or its items as
        /// navigation parameters and edit them in place.
        /// </summary>
        private FilterModel _filter;
        /// <summary>
        /// Snapshot of the first loaded selections, taken once in FilterDataCallback;
        /// CompareFilters measures the live Filter against it.
        /// </summary>
        private FilterModel _originalFilter;
        private bool _isLoadingFilters;
        private FilterTargetTypeEnum _targetType;
        /// <summary>
        /// Set once the filter has been saved and trimmed on leaving; UpdateFilterOptions then
        /// drops any data that arrives later, so the trimmed collections are not rebuilt.
        /// </summary>
        private bool _isNavigatedFrom;
        /// <summary>
        /// Keeps its default value when the search mode parameter is absent or Initialize returns
        /// early.
        /// </summary>
        private SearchMode _searchMode;

        public bool IsLoadingFilters
        {
            get => _isLoadingFilters;
            set => SetProperty(ref _isLoadingFilters, value);
        }

        public FilterModel Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        public ICommand NotExpandableItemSelectedCommand
        {
            get
            {
                // A new command is built on every read of the property. Focus rows carry no
                // options of their own, because focus options live in FilterFocuseGroups, so the
                // whole Filter is passed; every other row passes its own item.
                return new SingleExecutionCommand<FilterItemModel>(async item =>
                {
                    var parameters = new NavigationParameters();
                    if (item.Type == FilterType.Focus)
                    {
                        parameters.Add(ConstantHelper.FilterParameter, Filter);
                        await NavigationService.NavigateAsync<FilterGroupedOptionsPageViewModel>(parameters);
                    }
                    else
                    {
                        parameters.Add(ConstantHelper.FilterParameter, item);
                        await NavigationService.NavigateAsync<FilterOptionsPageViewModel>(parameters);
                    }
                });
            }
        }

        public SingleExecutionCommand ClearAllCommand
        {
            get
            {
                return new SingleExecutionCommand(() =>
                {
                    Filter.ClearAllOptions();
                });
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return new SingleExecutionCommand(() =>
                {
                    // At least one media type must stay enabled; otherwise the user is alerted and
                    // the page stays open with nothing tracked.
                    if (!Filter.IncludeAudio && !Filter.IncludeAudioWithSlides && !Filter.IncludeVideo)
                    {
                        UserDialogs.Instance.Alert("Please select at least one media type!");
                        return;
                    }

                    // Builds an analytics value such as "Style : Hatha, Yin". With nothing
                    // selected, or no Style category loaded, it becomes "Style : ".
                    var style = $"{FilterType.Style.ToString()} : {string.Join(", ", Filter.FilterCategories.FirstOrDefault(d => d.Type == FilterType.Style)?.FilterOptions.Where(d => d.IsSelected).Select(d => d.Title) ?? Enumerable.Empty<string>())}";

                    // Joins each focus group as "Title : options" with "; " between groups, e.g.
                    // groups Body (Hips, Back selected) and Mind (none) give "Body : Hips, Back;
                    // Mind : "; null groups give an empty string.
                    var focus = string.Join("; ", Filter.FilterFocuseGroups?.Select(data => $"{data.Title} : {string.Join(", ", data.FilterOptions.Where(d => d.IsSelected).Select(d => d.Title))}") ?? Enumerable.Empty<string>());

                    // Builds one "Type : a, b" string per type so the dictionary below can look
                    // each one up by key.
                    var types = new List<FilterType> { FilterType.Teacher, FilterType.Level, FilterType.Intensity };
                    var typePairs = new Dictionary<FilterType, string>();
                    foreach (var filterType in types)
                    {
                        // Uses the same "Type : a, b" form as Style, also when the category is
                        // missing.
                        typePairs.Add(filterType, $"{filterType.ToString()} : {string.Join(", ", Filter.FilterCategories.FirstOrDefault(d => d.Type == filterType)?.FilterOptions.Where(d => d.IsSelected).Select(d => d.Title) ?? Enumerable.Empty<string>())}");
                    }

                    var parameters = new Dictionary<string, string>
                    {
                        {ConstantHelper.TrackerEvents.Parameters.LENGTH,Filter.LengthString },
                        {ConstantHelper.TrackerEvents.Parameters.MEDIA, Filter.MediaString },
                        {ConstantHelper.TrackerEvents.Parameters.FOCUS, focus },
                        {ConstantHelper.TrackerEvents.Parameters.STYLE,  style},
                        {ConstantHelper.TrackerEvents.Parameters.TEACHER, typePairs[FilterType.Teacher] },
                        {ConstantHelper.TrackerEvents.Parameters.LEVEL,  typePairs[FilterType.Level] },
                        {ConstantHelper.TrackerEvents.Parameters.INTENSITY, typePairs[FilterType.Intensity] },
                    };

                    _trackerService.TrackEvent(ConstantHelper.TrackerEvents.FG_CLASSES_FILTER, parameters);

                    // Going back triggers OnNavigatedFrom, which decides whether the filter is
                    // saved and returned to the previous page.
                    NavigationService.GoBackAsync();
                });
            }
        }

        private object lockObj = new object();

        /// <summary>
        /// Only stores the services; nothing is loaded until Initialize receives a target type.
        /// </summary>
        public FilterPageViewModel(INavigationService navigationService,
            IDataManager dataManager,
            IDownloadManager downloadManager,
            ITrackerService trackerService)
            : base(navigationService)
        {
            _dataManager = dataManager;
            _downloadManager = downloadManager;
            _trackerService = trackerService;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without a target type nothing is requested, so Filter stays null.
            if (parameters.ContainsKey(ConstantHelper.FilterTargetTypeParameter))
            {
                _targetType = (FilterTargetTypeEnum)parameters[ConstantHelper.FilterTargetTypeParameter];
                if (_targetType == FilterTargetTypeEnum.Downloads)
                {
                    FilterModel downloaderFilter = _downloadManager.GetFilters();
                    // A saved downloads filter with categories or focus groups is used at once and
                    // no loading indicator is shown. The early return also skips reading the
                    // search mode parameter.
                    if (downloaderFilter.FilterCategories != null || downloaderFilter.FilterFocuseGroups != null)
                    {
                        FilterDataCallback(downloaderFilter);
                        return;
                    }
                    else
                    {
                        // The loading flag stays on until UpdateFilterOptions clears it; the first
                        // callback only builds Filter and does not reset the flag.
                        IsLoadingFilters = true;
                        _dataManager.GetFilters(FilterDataCallback, _targetType);
                    }
                }
                else
                {
                    IsLoadingFilters = true;
                    _dataManager.GetFilters(FilterDataCallback, _targetType);
                }
            }

            if (parameters.ContainsKey(ConstantHelper.SearchModeParameter))
            {
                _searchMode = (SearchMode)parameters[ConstantHelper.SearchModeParameter];
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Coming back from an option page: the selections were changed on shared objects, so
            // FilterFocuseGroups is announced again to refresh the bound views.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                Filter.TriggerPropertyChanged("FilterFocuseGroups");
            }
            base.OnNavigatedTo(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            NavigationMode navigationMode = parameters.GetNavigationMode();
            // Acts only on back navigation. It acts when CompareFilters reports a change, or
            // always for AllClasses outside FilterMode. Forward navigation to option pages skips
            // this block, so the live Filter is not trimmed while those pages still use it.
            if ((navigationMode == NavigationMode.Back && CompareFilters(_originalFilter, _filter))
                || (_targetType == FilterTargetTypeEnum.AllClasses
                    && _searchMode != SearchMode.FilterMode
                    && navigationMode == NavigationMode.Back))
            {
                _isNavigatedFrom = true;
                // The keyword is cleared after the comparison above, so neither the saved state
                // nor the returned filter carries a keyword.
                _filter.KeywordSearch = string.Empty;

                // Target types other than these three save nothing, but they still return the
                // filter below.
                switch (_targetType)
                {
                    case FilterTargetTypeEnum.Downloads:
                        _downloadManager.SaveFilterState(Filter);
                        break;
                    case FilterTargetTypeEnum.Favorites:
                        _dataManager.SaveFavoritesFilterState(Filter);
                        break;
                    case FilterTargetTypeEnum.AllClasses:
                        _dataManager.SaveAllClassesFilterState(Filter);
                        break;
                }

                // Keeps only the four selectable category types, each cut down to its selected
                // options, e.g. Style [Hatha✓, Yin] becomes Style [Hatha]. The Select sets
                // FilterOptions on the existing category objects in place, and the Length, Focus
                // and Media rows are dropped.
                _filter.FilterCategories = new ObservableRangeCollection<FilterItemModel>(
                    _filter.FilterCategories
                        .Where(c =>
                            c.Type == FilterType.Intensity
                            || c.Type == FilterType.Level
                            || c.Type == FilterType.Style
                            || c.Type == FilterType.Teacher)
                        .Select(c =>
                        {
                            c.FilterOptions = c.FilterOptions
                                .Where(o => o.IsSelected)
                                .ToList();
                            return c;
                        }));
                // Focus groups are cut down to selected options the same way; a null group list
                // stays null.
                _filter.FilterFocuseGroups = _filter
                    .FilterFocuseGroups
                    ?.Select(g =>
                        {
                            g.FilterOptions = g.FilterOptions
                                .Where(o => o.IsSelected)
                                .ToList();
                            return g;
                        })
                    .ToList();

                // The previous page reads the trimmed filter from this parameter.
                parameters.Add(ConstantHelper.FilterParameter, _filter);
            }

            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// On the first call, a null result becomes an empty FilterModel, and the categories
        /// collection is created if missing. Length goes at index 2, or at the end when there are
        /// fewer than three categories; Focus and Media always go last. E.g. [Style, Teacher,
        /// Level, Intensity] becomes [Style, Teacher, Length, Level, Intensity, Focus, Media].
        /// </summary>
        private async void FilterDataCallback(FilterModel filter)
        {
            if (Filter == null)
            {
                if (filter == null)
                    filter = new FilterModel();

                if (filter.FilterCategories == null)
                    filter.FilterCategories = new ObservableRangeCollection<FilterItemModel>();

                var lengthFilter = new FilterItemModel
                {
                    Type = FilterType.Length
                };

                if (filter.FilterCategories.Count < 3)
                {
                    filter.FilterCategories.Add(lengthFilter);
                }
                else
                {
                    filter.FilterCategories.Insert(2, lengthFilter);
                }
                filter.FilterCategories.Add(new FilterItemModel { Type = FilterType.Focus });
                filter.FilterCategories.Add(new FilterItemModel { Type = FilterType.Media });
                Filter = filter;

                // The snapshot copies the media flags and length bounds, and keeps only the four
                // selectable category types plus the focus groups, with their options passed
                // through Clone(). KeywordSearch is not copied into it.
                _originalFilter = new FilterModel
                {
                    IncludeAudio = filter.IncludeAudio,
                    IncludeVideo = filter.IncludeVideo,
                    IncludeAudioWithSlides = filter.IncludeAudioWithSlides,
                    MaxLength = filter.MaxLength,
                    MinLength = filter.MinLength,
                    FilterFocuseGroups = filter.FilterFocuseGroups == null
                        ? new List<FilterCategoryModel>()
                        : filter.FilterFocuseGroups
                            .Select(c => new FilterCategoryModel()
                            {
                                Title = c.Title,
                                FilterOptions = c.FilterOptions
                                    .Select(o => o.Clone())
                                    .ToList(),
                            })
                            .ToList(),
                    FilterCategories = filter.FilterCategories == null
                        ? new ObservableRangeCollection<FilterItemModel>()
                        : new ObservableRangeCollection<FilterItemModel>(filter.FilterCategories
                            .Where(c =>
                                c.Type == FilterType.Intensity
                                || c.Type == FilterType.Level
                                || c.Type == FilterType.Style
                                || c.Type == FilterType.Teacher)
                            .Select(c => new FilterItemModel()
                            {
                                Type = c.Type,
                                FilterOptions = c.FilterOptions
                                    .Select(o => o.Clone())
                                    .ToList(),
                            })),
                };
            }
            else
            {
                // Any call after Filter exists merges the new data instead of replacing the model.
                UpdateFilterOptions(filter);
            }
        }

        /// <summary>
        /// Rebuilds each category's options from the new data. An option is selected only if an
        /// option with the same Id was selected before. E.g. old Teacher A✓, B with new A, C gives
        /// A✓, C; B disappears.
        /// </summary>
        private void UpdateFilterOptions(FilterModel newFilter)
        {
            if (newFilter == null || _isNavigatedFrom)
            {
                IsLoadingFilters = false;
                return;
            }

            if (Filter != null && Filter.FilterCategories != null)
            {
                if (Filter.FilterCategories != null)
                {
                    // Edits a copy and assigns it once at the end, so bindings see a single
                    // replacement.
                    var filterCategories = new ObservableRangeCollection<FilterItemModel>(Filter.FilterCategories);
                    foreach (var category in newFilter.FilterCategories)
                    {
                        var filterOptions = new List<FilterOptionItemModel>();

                        // A category type not already on the page gets a fresh empty model;
                        // removing it below finds nothing, so it is only inserted.
                        var updatedCategory = Filter.FilterCategories.FirstOrDefault(c => c.Type == category.Type);
                        if (updatedCategory == null)
                        {
                            updatedCategory = new FilterItemModel
                            {
                                Type = category.Type,
                            };
                        }

                        foreach (var item in category.FilterOptions)
                        {
                            var matchingOption = updatedCategory.FilterOptions?.FirstOrDefault(i => i.Id == item.Id);
                            filterOptions.Add(new FilterOptionItemModel
                            {
                                Title = item.Title,
                                Id = item.Id,
                                IsSelected = matchingOption != null && matchingOption.IsSelected,
                            });
                        }

                        updatedCategory.FilterOptions = filterOptions;
                        // Reinserts at a fixed slot matching the layout FilterDataCallback
                        // produced: Style 0, Teacher 1, Level 3, Intensity 4, with Length staying
                        // at 2.
                        filterCategories.Remove(updatedCategory);
                        var index = -1;
                        switch (category.Type)
                        {
                            case FilterType.Style:
                                index = 0;
                                break;
                            case FilterType.Teacher:
                                index = 1;
                                break;
                            case FilterType.Level:
                                index = 3;
                                break;
                            case FilterType.Intensity:
                                index = 4;
                                break;
                        }

                        filterCategories.Insert(index, updatedCategory);
                    }

                    Filter.FilterCategories = filterCategories;
                }

                // Focus groups are matched by Title rather than by Id. The rebuilt list holds only
                // groups present in the new data, so groups absent from it are dropped.
                if (newFilter.FilterFocuseGroups != null)
                {
                    var filterFocuseGroups = new List<FilterCategoryModel>();
                    foreach (var group in newFilter.FilterFocuseGroups)
                    {
                        var filterOptions = new List<FilterOptionItemModel>();

                        var updatedGroup = Filter.FilterFocuseGroups?.FirstOrDefault(g => g.Title == group.Title);
                        if (updatedGroup == null)
                        {
                            updatedGroup = new FilterCategoryModel
                            {
                                Title = group.Title
                            };
                        }

                        foreach (var item in group.FilterOptions)
                        {
                            var matchingOption = updatedGroup.FilterOptions?.FirstOrDefault(i => i.Id == item.Id);
                            filterOptions.Add(new FilterOptionItemModel
                            {
                                Title = item.Title,
                                Id = item.Id,
                                IsSelected = matchingOption != null && matchingOption.IsSelected,
                            });
                        }

                        updatedGroup.FilterOptions = filterOptions;
                        filterFocuseGroups.Add(updatedGroup);
                    }

                    Filter.FilterFocuseGroups = filterFocuseGroups;
                }
            }

            IsLoadingFilters = false;
        }

        /// <summary>
        /// Returns true when anything differs: media flags, length bounds, selected option Ids in
        /// the four category types, selected focus option Ids, or the keyword. Equal counts plus
        /// every original Id being found means equal. E.g. original {1,2} and current {2,3} have
        /// the same count, but 1 is missing, so the result is true.
        /// </summary>
        private bool CompareFilters(FilterModel originalFilter, FilterModel currentFilter)
        {
            if (originalFilter.IncludeAudio != currentFilter.IncludeAudio)
            {
                return true;
            }

            if (originalFilter.IncludeVideo != currentFilter.IncludeVideo)
            {
                return true;
            }

            if (originalFilter.IncludeAudioWithSlides != currentFilter.IncludeAudioWithSlides)
            {
                return true;
            }

            if (originalFilter.MinLength != currentFilter.MinLength)
            {
                return true;
            }

            if (originalFilter.MaxLength != currentFilter.MaxLength)
            {
                return true;
            }

            var originalCategories = originalFilter.FilterCategories.SelectMany(c => c.FilterOptions).Where(o => o.IsSelected).ToList();
            // The live side is limited to the same four types as the snapshot, because it also
            // holds the Length, Focus and Media rows.
            var currentCategories = currentFilter.FilterCategories.Where(c => c.Type == FilterType.Intensity || c.Type == FilterType.Level || c.Type == FilterType.Style || c.Type == FilterType.Teacher).SelectMany(c => c.FilterOptions)?.Where(o => o.IsSelected).ToList();


            if (originalCategories.Count != currentCategories.Count)
            {
                return true;
            }

            foreach (var option in originalCategories)
            {
                if (currentCategories.All(o => o.Id != option.Id))
                {
                    return true;
                }
            }

            var originalFocuses = originalFilter.FilterFocuseGroups.SelectMany(c => c.FilterOptions).Where(o => o.IsSelected).ToList();
            var currentFocuses = currentFilter.FilterFocuseGroups?.SelectMany(c => c.FilterOptions).Where(o => o.IsSelected).ToList();

            // When the live focus groups are null, the null count differs from the snapshot's list
            // count, which is never null, so the result is true.
            if (originalFocuses?.Count != currentFocuses?.Count)
            {
                return true;
            }

            foreach (var option in originalFocuses)
            {
                if (currentFocuses.All(o => o.Id != option.Id))
                {
                    return true;
                }
            }

            if (originalFilter.KeywordSearch != currentFilter.KeywordSearch)
            {
                // Null and empty keywords count as equal, e.g. null and "" give false, while
                // "yoga" and null give true.
                return string.IsNullOrEmpty(originalFilter.KeywordSearch) && string.IsNullOrEmpty(currentFilter.KeywordSearch) ? false :  true;
            }

            return false;
        }
    }
}
