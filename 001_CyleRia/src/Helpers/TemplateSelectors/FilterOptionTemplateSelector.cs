/*
 * Lays out focus filter options as a tree: an item with no ParentId is a group header, and any
 * other item is a child.
 */
using Xamarin.Forms;
using CyleRia.Models.Views;

namespace CyleRia.Helpers.TemplateSelectors
{
    public class FilterOptionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GroupTemplate { get; set; }
        public DataTemplate SubItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items must be FilterFocusItemModel; any other type yields null, and the ParentId
            // access then throws.
            var model = item as FilterFocusItemModel;

            return model.ParentId == null ? GroupTemplate : SubItemTemplate;
        }
    }
}
