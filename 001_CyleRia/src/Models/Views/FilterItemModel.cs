/*
 * One filter category row: its type, display text, options list and whether the options are shown.
 * Only FilterOptions and ShouldDisplayOptions notify when set.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using CyleRia.Models.Enums;

namespace CyleRia.Models.Views
{
    public class FilterItemModel : BindableBase
    {
        List<FilterOptionItemModel> _filterOptions;

        bool _shouldDisplayOptions;

        public FilterType Type { get; set; }

        public string FilterText { get; set; }

        public List<FilterOptionItemModel> FilterOptions { get { return _filterOptions; } set { SetProperty(ref _filterOptions, value); } }

        public bool ShouldDisplayOptions { get { return _shouldDisplayOptions; } set { SetProperty(ref _shouldDisplayOptions, value); } }

        /// <summary>
        /// Exposes the protected RaisePropertyChanged so outside code can refresh bindings after
        /// changing data in place.
        /// </summary>
        public void TriggerPropertyChanged(string name)
        {
            RaisePropertyChanged(name);
        }
    }
}
