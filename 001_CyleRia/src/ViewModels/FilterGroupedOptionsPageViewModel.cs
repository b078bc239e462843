/*
 * Edits a grouped filter as one flat, collapsible list. Each group becomes a header item with a
 * new GUID and no ParentId, followed by its options, whose ParentId points at that header. Tapping
 * a header expands or collapses it, and tapping an option toggles its IsSelected flag. A search
 * shows every matching option under its header and restores the previous list when the search is
 * cleared. The flat items are working copies: the choices are written back into Filter's options
 * only when the page is left by back navigation, so Apply only needs to go back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Navigation;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Views;

namespace CyleRia.ViewModels
{
    public class FilterGroupedOptionsPageViewModel: ViewModelBase
    {
        private string _searchText;
        private FilterModel _filter;
        /// <summary>
        /// All headers and options in display order. Every visible list holds these same objects,
        /// so an IsSelected toggle in any view reaches this list.
        /// </summary>
        private List<FilterFocusItemModel> _allFilterFocusItems;
        private List<FilterFocusItemModel> _filterFocusItems;
        /// <summary>
        /// A snapshot of the list as it was before searching began. It is non-null only while a
        /// search is active, and IsSearching is based on that.
        /// </summary>
        private List<FilterFocusItemModel> _filterFocusItemsCopy;
        /// <summary>
        /// Only the header items, used to drop headers with no matching option from search results.
        /// </summary>
        private List<FilterFocusItemModel> _filterFocusGroups;

        public string SearchText
        {
            get => _searchText;
            set
            {
                if(!string.IsNullOrWhiteSpace(value))
                {
                    // The snapshot is taken only on the first non-blank text, so refining the
                    // query keeps the list from before the search.
                    if(_filterFocusItemsCopy == null)
                    {
                        _filterFocusItemsCopy = new List<FilterFocusItemModel>(_filterFocusItems);
                        RaisePropertyChanged(nameof(IsSearching));
                    }

                    // Example: the query "yo" over group "Style" with options "Yoga" and "Run"
                    // keeps the Style header and Yoga. Every header passes this filter and is
                    // removed below if none of its options matched.
                    var items = _allFilterFocusItems.Where(r => r.Title.ToLower().Contains(value.ToLower()) || r.ParentId == null).ToList();

                    foreach (var group in _filterFocusGroups)
                    {
                        if (items.All(i => i.ParentId != group.Id))
                        {
                            items.Remove(group);
                        }
                    }

                    // Search results show every matching option whatever the expand state, because
                    // they are taken from the full list and not from the visible one.
                    FilterFocusItems = items;
                }
                else if(_filterFocusItemsCopy != null)
                {
                    // A copy of the snapshot is shown so later in-place expansion cannot change
                    // the stored list.
                    FilterFocusItems = new List<FilterFocusItemModel>(_filterFocusItemsCopy);
                    _filterFocusItemsCopy = null;
                    RaisePropertyChanged(nameof(IsSearching));
                }
                
                SetProperty(ref _searchText, value);
            }
        }

        public bool IsSearching => _filterFocusItemsCopy != null;
        public List<FilterFocusItemModel> AllFilterFocusItems => _allFilterFocusItems;

        public FilterModel Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value); 
        }

        public List<FilterFocusItemModel> FilterFocusItems
        {
            get => _filterFocusItems;
            set => SetProperty(ref _filterFocusItems, value);   
        }

        public FilterFocusItemModel SelectedFilterOption
        {
            get => null;
            set
            {
                if (value == null)
                {
                    return;
                }

                if (value.ParentId == null)
                {
                    // Header taps do nothing while searching, because results already show every
                    // matching option.
                    if (!IsSearching)
                    {
                        List<FilterFocusItemModel> items;

                        if (!value.IsExpanded)
                        {
                            items = ExpandGroup(value);
                        }
                        else
                        {
                            items = _filterFocusItems.Where(r => r.ParentId != value.Id).ToList();
                        }

                        value.IsExpanded = !value.IsExpanded;
                        // Wrapping in a new list gives SetProperty a new reference, so the view
                        // refreshes even though ExpandGroup changed the current list in place.
                        FilterFocusItems = new List<FilterFocusItemModel>(items);
                    }                  
                }
                else
                {
                    value.IsSelected = !value.IsSelected;
                }
                RaisePropertyChanged(nameof(SelectedFilterOption));
            }
        }

        public ICommand ApplyCommand => new SingleExecutionCommand(() =>
        {
            NavigationService.GoBackAsync();
        });

        public ICommand ClearCommand => new SingleExecutionCommand(() =>
        {
            if(Filter != null && Filter.FilterFocuseGroups != null)
            {
                // Rebuilds the flat list with every option unselected. Filter itself is not
                // touched until back navigation copies these flags into it.
                CopyGroupedItemsToOneLevelList(true);
                SearchText = string.Empty;
                // Assigned last, so it replaces any list that clearing the search restored; all
                // groups show as collapsed headers.
                FilterFocusItems = new List<FilterFocusItemModel>(_allFilterFocusItems.Where(r => r.ParentId == null));
            }
        });   

        public FilterGroupedOptionsPageViewModel(INavigationService navigationService)
            :base(navigationService)
        {           
        }

        private List<FilterFocusItemModel> ExpandGroup(FilterFocusItemModel value)
        {
            // Children are inserted right after the header in their original order. Example:
            // expanding A in [A, B] with children a1 and a2 inserts them at 1 and 2, giving [A,
            // a1, a2, B]. When the header is last, the index passes the end and the children are
            // appended.
            var index = _filterFocusItems.IndexOf(value);
            var items = _allFilterFocusItems.Where(r => r.ParentId == value.Id);
            var list = _filterFocusItems;

            foreach (var item in items)
            {
                index++;

                if (list.Count - 1 < index)
                {
                    list.Add(item);
                }
                else
                {
                    list.Insert(index, item);
                }
            }

            return list;
        }

        private void CopyGroupedItemsToOneLevelList(bool clear = false)
        {
            // Both lists are rebuilt from scratch, so header ids change on every call and any
            // expand state is lost.
            _allFilterFocusItems = new List<FilterFocusItemModel>();
            _filterFocusGroups = new List<FilterFocusItemModel>();

            foreach (var group in Filter.FilterFocuseGroups)
            {
                var itemGroup = new FilterFocusItemModel { Title = group.Title, Id = Guid.NewGuid().ToString() };
                _allFilterFocusItems.Add(itemGroup);
                _filterFocusGroups.Add(itemGroup);

                foreach (var option in group.FilterOptions)
                {
                    _allFilterFocusItems.Add(new FilterFocusItemModel
                    {
                        Title = option.Title,
                        ParentId = itemGroup.Id,
                        IsSelected = !clear && option.IsSelected,
                        Id = option.Id
                    });
                }
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey(ConstantHelper.FilterParameter))
            {
                Filter = parameters[ConstantHelper.FilterParameter] as FilterModel;

                if (Filter != null && Filter.FilterFocuseGroups != null)
                {
                    CopyGroupedItemsToOneLevelList();
                    // The page opens with only the group headers shown.
                    FilterFocusItems = new List<FilterFocusItemModel>(_allFilterFocusItems.Where(r => r.ParentId == null));
                }
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Any back navigation commits, including Apply, which simply calls GoBackAsync.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                foreach (var category in Filter.FilterFocuseGroups)
                {
                    foreach (var option in category.FilterOptions)
                    {
                        var filterItem = _allFilterFocusItems.FirstOrDefault(o => o.Id == option.Id);
                        // Options are matched by id. An option with no flat item is written back
                        // as unselected.
                        option.IsSelected = filterItem != null && filterItem.IsSelected;
                    }
                }
            }

            base.OnNavigatedFrom(parameters);
        }
    }
}
