/*
 * Selectable filter option with an id, plus a title and selection flag that raise change
 * notification.
 */
using Prism.Mvvm;

namespace CyleRia.Models.Views
{
    public class FilterOptionItemModel : BindableBase
    {
        string _title;

        bool _isSelected;

        public string Id { get; set; }

        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }

        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }

        /// <summary>
        /// Shallow copy: the value fields are duplicated, and the copy can be selected
        /// independently of the original.
        /// </summary>
        public FilterOptionItemModel Clone() => MemberwiseClone() as FilterOptionItemModel;
    }
}
