/*
 * A titled group of filter options whose list raises change notification when it is replaced.
 */
using System.Collections.Generic;
using Prism.Mvvm;

namespace CyleRia.Models.Views
{
    public class FilterCategoryModel : BindableBase
    {
        List<FilterOptionItemModel> _filterOptions;

        public string Title { get; set; }

        public List<FilterOptionItemModel> FilterOptions { get { return _filterOptions; } set { SetProperty(ref _filterOptions, value); } }
    }
}
