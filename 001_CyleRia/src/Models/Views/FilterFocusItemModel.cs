/*
 * Filter option that also tracks a parent id and expansion state.
 */
namespace CyleRia.Models.Views
{
    public class FilterFocusItemModel : FilterOptionItemModel
    {
        public string ParentId { get; set; }

        public bool IsExpanded { get; set; }
    }
}
