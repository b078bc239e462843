/*
 * Summarises selected filter options as comma-separated titles for two bound shapes: a flat list
 * of options from one group, or a list of categories whose options are scanned in turn. Any other
 * value, or no selection at all, shows a placeholder dash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using CyleRia.Models.Views;

namespace CyleRia.Convertors
{
    public class FilterSelectedOptionsToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<FilterOptionItemModel> groupedItems)
            {
                if (groupedItems != null && groupedItems.Count > 0)
                {
                    // Keeps only selected options, in list order; an empty list or no selection
                    // skips to the placeholder.
                    var selectedItems = groupedItems.Where(i => i.IsSelected).ToList();
                    if (selectedItems.Count > 0)
                    {
                        var builder = new StringBuilder();
                        foreach (var item in selectedItems)
                        {
                            builder.Append(item.Title);

                            // The separator follows every item except the last selected one, so
                            // selected A, B and C give "A, B, C" with no trailing comma.
                            if (item != selectedItems.Last())
                                builder.Append(", ");
                        }
                        return builder.ToString();
                    }
                }
            }
            else
            {
                // Any value that is not an option list lands here, including null; a null or
                // unmatched type leaves groups null and reaches the placeholder.
                var groups = value as List<FilterCategoryModel>;
                if (groups != null)
                {
                    if (groups != null && groups.Count > 0)
                    {
                        var selectedItemBuilder = new StringBuilder();
                        // Titles from all categories are joined into one string in category order,
                        // so A selected in the first category and B in the second give "A, B".
                        // Categories with no option list are skipped.
                        foreach (var group in groups)
                        {
                            if (group.FilterOptions != null)
                            {
                                foreach (var item in group.FilterOptions)
                                {
                                    if (item.IsSelected)
                                    {
                                        if (selectedItemBuilder.Length > 0)
                                            selectedItemBuilder.Append(", ");

                                        selectedItemBuilder.Append(item.Title);
                                    }
                                }
                            }
                        }

                        // If categories exist but none of their options is selected, the builder
                        // stays empty and the result is the placeholder.
                        if (selectedItemBuilder.Length > 0)
                            return selectedItemBuilder.ToString();
                    }
                }
            }

            return " —";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
