/*
 * Lets the user pick options of a single filter from a searchable list. On Initialize it clones
 * each of Filter's options and works only on those clones. Search and sorting build new lists from
 * the clones, and taps toggle IsSelected on the clones. The filter is changed only when the page
 * is left by back navigation, which replaces Filter.FilterOptions with the clone list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Navigation;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Views;

namespace CyleRia.ViewModels
{
    public class FilterOptionsPageViewModel: ViewModelBase
    {
        private string _searchText;
        private FilterItemModel _filter;
        /// <summary>
        /// Clones of the filter's options in their original order. Every displayed list is built
        /// from this list and holds the same objects.
        /// </summary>
        private List<FilterOptionItemModel> _originalFilterOptions;
        private List<FilterOptionItemModel> _filterOptions;

        public string SearchText
        {
            get => _searchText;
            set
            {
                // The field is stored before filtering because the filter lambda reads
                // _searchText, not value.
                SetProperty(ref _searchText, value);

                if (string.IsNullOrWhiteSpace(value))
                {
                    FilterOptions = new List<FilterOptionItemModel>(_originalFilterOptions);
                }
                else
                {
                    // Matches are case-insensitive substrings of the title. Example: "RUN" matches
                    // "Trail running".
                    FilterOptions = new List<FilterOptionItemModel>(_originalFilterOptions.Where(i => i.Title.ToLower().Contains(_searchText.ToLower())));
                }
            }
        }

        public FilterItemModel Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);   
        }

        public List<FilterOptionItemModel> FilterOptions
        {
            get => _filterOptions;
            // Every assigned list is reordered with selected options first, and the original order
            // is kept within each group. Toggling an option does not reorder it until the next
            // assignment, such as a search change.
            set => SetProperty(ref _filterOptions, value.OrderByDescending(i => i.IsSelected).ToList());   
        }

        public FilterOptionItemModel SelectedFilterOption
        {
            get => null;
            set
            {
                if(value == null)
                {
                    return;
                }
                // The clone is toggled in place, so its state survives searches and is included in
                // the write-back.
                value.IsSelected = !value.IsSelected;
                RaisePropertyChanged(nameof(SelectedFilterOption));
            }
        }

        public ICommand ApplyCommand => new SingleExecutionCommand(() =>
        {
            // Going back is enough to apply, because OnNavigatedFrom writes the clones back.
            NavigationService.GoBackAsync();
        });

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                // On any back navigation the filter receives the edited clones, in their original
                // order and not sorted.
                Filter.FilterOptions = _originalFilterOptions;
            }

            base.OnNavigatedFrom(parameters);
        }

        public FilterOptionsPageViewModel(INavigationService navigationService)
            :base(navigationService)
        {
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey(ConstantHelper.FilterParameter))
            {
                Filter = parameters[ConstantHelper.FilterParameter] as FilterItemModel;

                if (Filter != null)
                {
                    _originalFilterOptions = new List<FilterOptionItemModel>();

                    foreach (var option in Filter.FilterOptions)
                    {
                        // Cloning means toggles made on this page reach Filter only through the
                        // write-back in OnNavigatedFrom.
                        _originalFilterOptions.Add(option.Clone());
                    }

                    FilterOptions = new List<FilterOptionItemModel>(_originalFilterOptions);
                }
            }
        } 
    }
}
